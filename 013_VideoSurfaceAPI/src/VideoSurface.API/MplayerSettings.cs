/*
 * Holds one surface's network address and identity; Player builds every request URL from its Ip
 * and Port.
 */
using System;
using System.Net.NetworkInformation;

namespace VideoSurface.API
{
    public class MplayerSettings
    {
        public int Port { get; set; } = 9737;
        public string Ip { get; set; } = "192.168.88.111";
        public string Name { get; set; } = "Surface";
        public System.Guid Guid  { get; set; }

        public int Id { get; set; }
    }
}
