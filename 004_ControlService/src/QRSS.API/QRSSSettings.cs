/*
 * Stored record of one QR scanner, keyed by a Guid; Rpi builds every request URL from its
 * IPAddress and Port.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace QRSS.API
{
    /// <summary>
    /// Where a QR scanner (QRSS) answers.
    /// </summary>
    public class QRSSSettings
    {
        [Key]
        public Guid Guid { get; set; }
        public int CurrentSettingsID { get; set; }
        /// <summary>
        /// Required rejects empty strings by default, so these "" defaults still fail validation
        /// until real values are set.
        /// </summary>
        [Required]
        public string Name { get; set; } = "";
        [Required]
        public string IPAddress { get; set; } = "";
        [Required]
        public string Port { get; set; } = "";
    }
}
