/*
 * Describes one video surface's name, IP and port; callers find a surface by its Guid before
 * sending requests to it.
 */
using System;

namespace ControlService.Models.Settings
{
    public class MplayerSettings
    {
        public Guid Guid { get; set; }
        public int Id { get; set; }
        public string Name { get; set; } = "Surface";
        public int Port { get; set; } = 9737;
        public string Ip { get; set; } = "192.168.88.111";
    }
}
