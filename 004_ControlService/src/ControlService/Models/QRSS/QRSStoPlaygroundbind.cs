using SQLite;
using System;

namespace ControlService.Models.QRSS
{
    /// <summary>
    /// Binding QRSS and Playground on MainServer
    /// </summary>
    public class QRSStoPlaygroundBind
    {
        /// <summary>
        /// Uniq
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id
        { get; set; }

        /// <summary>
        /// For a database assistance
        /// </summary>
        public string Name
        { get; set; }

        /// <summary>
        /// Play Uniq 
        /// </summary>
        public int PlaygroundGid
        { get; set; }

        /// <summary>
        /// QRSS Guid
        /// </summary>
        public Guid QRSSGuid
        { get; set; }
    }
}
