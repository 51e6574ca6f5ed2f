/*
 * Entity Framework model of a playground, with its agents, child playgrounds, session options and
 * the location it belongs to.
 */
using Talmetia.Model;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace ControlService.Models
{
    public class Playground : IPlayground
    {
        /// <summary>
        /// Marks Id as the database primary key, while Gid is kept as a separate number.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }

        public int Gid { get; set; }

        public int AnchorPresetID { get; set; }

        public string Name { get; set; } = null!;

        public string CustomName { get; set; } = "";

        public bool IsChild { get; set; }

        public bool IsNative { get; set; } = false;

        public PlaygroundType Type { get; set; }
        public List<AgentsGuid> Agents { get; set; } = null!;

        public List<Child> Childs { get; set; } = new List<Child>();

        public bool TechSessionControl { get; set; }

        public bool UseCustomIcon { get; set; }

        public bool UseCustomName { get; set; }

        public bool IsPromoAvaliable { get; set; }

        public string Token { get; set; }

        // Тип трекинга "Хмд и 2 контроллера" или "Хмд и контроллеры".
        // Устанавливается при запуске сессии
        public string DefaultTrackingType { get; set; } = null!;

        /// <summary>
        /// Left out of JSON, so a serialized playground does not carry its location with it.
        /// </summary>
        [JsonIgnore]
        public Location? LocationItem { get; set; } = null!;
    }
}
