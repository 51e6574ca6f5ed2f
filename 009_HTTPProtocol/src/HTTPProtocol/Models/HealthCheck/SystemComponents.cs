/*
 * Data models for a machine's hardware snapshot. SystemComponents gathers processor, memory,
 * motherboard, disk and network card details along with warning and error lists. DiskInfo and
 * NetCardInfo each describe a single entry in those lists. In SystemComponents every list starts
 * empty and every model string starts as empty text, so a freshly built report has no null
 * collections or model names.
 */
using HTTPProtorol.Models.HealthCheck;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace HTTPProtocol.Models.HealthCheck
{
    public class DiskInfo
    {
        public DiskInfo() { }
        public string Name { get; set; }
        public double TotalSpace { get; set; }
        public double FreeSpace { get; set; }
        public bool SMARTStatus { get; set; }

    }

    public class NetCardInfo
    {
        public NetCardInfo() { }
        public string Name { get; set; }
        public int MaxSpeed { get; set; }
    }

    /// <summary>
    /// Содержит информацию о системных комплектующих (процессор, диски, сетевые платы и т.д.)
    /// необходимых для оценки производительности и готовности машины к выполнению задач внутреннего клиента.
    /// </summary>
    public class SystemComponents
    {
        /// <summary>
        /// Each new instance gets a fresh Guid and the local creation time, so separately created
        /// reports carry distinct identifiers without the caller assigning them.
        /// </summary>
        public Guid Guid { get; set; } = Guid.NewGuid();
        public DateTime Created { get; set; } = DateTime.Now;
        public string GPUModel { get; set; } = "";
        public string CPUModel { get; set; } = "";
        /// <summary>
        /// RAMqty has no initializer and reads 0 until it is set.
        /// </summary>
        public double RAMqty { get; set; }
        public string MotherboardModel { get; set; } = "";
        public List<DiskInfo> Disks { get; set; } = new List<DiskInfo>();
        public List<DiskInfo> BuildsFolderSpace { get; set; } = new List<DiskInfo>();
        public List<NetCardInfo> NetCards { get; set; } = new List<NetCardInfo>();
        /// <summary>
        /// FirewallStatus starts as true and stays so unless a check sets it otherwise.
        /// </summary>
        public bool FirewallStatus { get; set; } = true;
        public List<string> Warnings { get; set; } = new List<string>();
        public List<string> Errors { get; set; } = new List<string>();


    }
}
