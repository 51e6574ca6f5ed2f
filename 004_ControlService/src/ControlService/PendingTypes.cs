// Placeholders, not part of the program: the few members of other parts that the database model's classes
// name, so that the model, DataContext and the migrations build before those parts do. Each one is the real
// class's member as its callers use it. Delete a placeholder as soon as its owner is in the build:
// LocationService with AgentWrapper and RegistryService (004's services).
using System;
using System.Collections.Generic;
using ControlService.Models.Builds;

namespace ControlService.Models
{
    public class AgentWrapper
    {
        public Agent Model { get; private set; }
    }
}

namespace ControlService.Modules.Location
{
    public class LocationService
    {
        public static Dictionary<Guid, ControlService.Models.AgentWrapper> Agents { get; } = new();
    }
}

namespace ControlService.Modules.Registry
{
    public class RegistryService
    {
        public static List<ArtifactManifest> ManifestList = new();
    }
}
