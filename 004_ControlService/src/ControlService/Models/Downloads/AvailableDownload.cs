/*
 * Describes one downloadable item by name, size and creation time.
 */
using System;

namespace ControlService.Models.Downloads
{
    public class AvailableDownload
    {
        public string Name { get; set; }
        public long Size { get; set; }
        public DateTime CreationTime { get; set; }
    }
}
