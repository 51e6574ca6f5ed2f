namespace ControlService.Models.Anchor
{
    /// <summary>
    /// The constructor sets only Name and IsActive. ID keeps its default of zero until assigned.
    /// </summary>
    public class AnchorPresetBinding
    {
        /// <summary>
        ///     ID
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        ///     Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     Availability
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        ///     Constructs instance with name and availability
        /// </summary>
        public AnchorPresetBinding(string name, bool isActive)
        {
            this.Name = name;
            this.IsActive = isActive;
        }
    }
}
