/*
 * Legacy shapes of a location and its playgrounds. GetNewStyle turns an OldPlayground into the
 * current Playground model.
 */
using Talmetia.Model;
using Microsoft.VisualBasic;

namespace ControlService.Models
{
    public class OldLocation
    {

        public int Id { get; set; } 

        public int Gid { get; set; } 

        public string Name { get; set; } = null!;

        public List<OldPlayground> Playgrounds { get; set; } = null!;



    }

    public class OldPlayground
    {

        public int Id { get; set; }

        public int Gid { get; set; }

        public string Name { get; set; } = null!;

        public string CustomName { get; set; } = "";

        public bool IsChild { get; set; }

        public PlaygroundType Type { get; set; }

        /// <summary>
        /// Must be assigned before GetNewStyle is called, because that method loops over it.
        /// </summary>
        public List<Guid> Agents { get; set; } = null!;

        public List<long> Childs { get; set; } = new List<long>();

        public bool TechSessionControl { get; set; }

        public bool UseCustomIcon { get; set; }

        public bool UseCustomName { get; set; }

        /// <summary>
        /// Copies the scalar fields and wraps each child id in a Child. Agents get sequential Ids
        /// in list order, so three guids become 1, 2 and 3. Fields the old shape lacks, such as
        /// Token or IsNative, keep their Playground defaults.
        /// </summary>
        public Playground GetNewStyle()
        {
            var p = new Playground()
            {
                Id = this.Id,
                Gid = this.Gid,
                Name = this.Name,
                CustomName = this.CustomName,
                IsChild = this.IsChild,
                Type = this.Type,
                TechSessionControl = this.TechSessionControl,
                UseCustomIcon = this.UseCustomIcon,
                UseCustomName = this.UseCustomName,
                Agents = new List<AgentsGuid>()
            };

            foreach (var chlid in this.Childs)
            {
                p.Childs.Add(new Child
                {
                    Id = chlid,
                });
            }

            foreach (var agent in this.Agents)
            {
                p.Agents.Add(new AgentsGuid()
                {
                    Id = p.Agents.Count + 1,
                    Guid = agent
                });
            }

            return p;
        }
    }
}
