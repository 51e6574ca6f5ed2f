/*
 * Oculus settings for an agent: two helmet records with IP, port and serial, plus flags choosing
 * how they are used.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations.Schema;

namespace ControlService.Models
{
    public class AgentOculusSettings
    {
        [JsonIgnore]
        public int Id { get; set; }
        public bool UseOculusQuest { get; set; }
        public bool UseTwoHelmets { get; set; }
        public bool UseALVR { get; set; } = false;
        public bool UseVirtualDesktop { get; set; } = true;
        public bool UseSecondOculus { get; set; }
        [JsonIgnore, NotMapped]
        public string OculusQuestSerial => UseSecondOculus ? Helmet2?.OculusQuestSerial : Helmet1?.OculusQuestSerial;
        public OculusHelmet Helmet1 { get; set; } = new OculusHelmet();
        public OculusHelmet Helmet2 { get; set; } = new OculusHelmet();
    }
    public class OculusHelmet
    {
        [JsonIgnore]
        public int Id { get; set; }
        public string OculusQuestIp { get; set; }
        public int OculusQuestPort { get; set; } = 8734;
        public string OculusQuestSerial { get; set; }
    }
}
