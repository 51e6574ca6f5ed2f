namespace HTTPProtocol.Models
{
    /// <summary>
    /// Определяет роли, которые поддерживаются системой.
    /// </summary>
    public enum Role
    {
        /// <summary>
        /// Explicit values keep each member's number fixed if members are reordered.
        /// </summary>
        Backpack = 0,
        Admin = 1,
    }

}
