/*
 * Describes a configuration made of a Guid and the tokens of the playgrounds bound to it. The
 * tokens are looked up in the database by each playground Gid. Two configurations are equal when
 * their Guids match and their token lists hold the same values in the same order.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ControlService.Models.ADB
{
    public class TalmetiaHMDConfig
    {
        /// <summary>
        /// HMD Uniq value
        /// </summary>
        public Guid HMDGuid { get; set; } = Guid.NewGuid();

        public List<string> PlaygroundsTokens { get; set; } = new();

        public TalmetiaHMDConfig()
        {
        }

        public TalmetiaHMDConfig(HMDtoAgentBind hmd)
        {
            // Guid.Parse throws FormatException when hmd.HMD is not valid Guid text.
            this.HMDGuid = Guid.Parse(hmd.HMD);

            foreach (int plg in hmd.PlaygroundsGids)
            {
                using DataBaseContext.DataContext dataContext = Startup.dataContext;

                var playground = dataContext.Playgrounds.FirstOrDefault(p => p.Gid == plg);

                // A playground that is not found, or that has no token, is skipped, so the list
                // can be shorter than PlaygroundsGids.
                if (playground?.Token == null) continue;

                this.PlaygroundsTokens.Add(playground.Token);
            }
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as TalmetiaHMDConfig);
        }

        public bool Equals(TalmetiaHMDConfig hMDConfig)
        {
            return hMDConfig != null &&
                    this.PlaygroundsTokens.SequenceEqual(hMDConfig.PlaygroundsTokens) &&
                    this.HMDGuid == hMDConfig.HMDGuid;
        }

        public override int GetHashCode() => HashCode.Combine(PlaygroundsTokens, HMDGuid);
    }
}
