namespace ControlService.Models.ADB
{
    /// <summary>
    /// Package Permission model
    /// </summary>
    public class Permission
    {
        /// <summary>
        /// Permission name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Permission state flag
        /// </summary>
        public bool Enabled { get; set; }
    }
}
