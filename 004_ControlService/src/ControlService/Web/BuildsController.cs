/*
 * Exposes build manifests over HTTP and forwards build changes to the injected RegistryService.
 * Reads go straight to the static RegistryService.ManifestList and are filtered by an application
 * id parsed from the route. The POST form of List also opens a data context and checks each
 * connected agent's installed versions. Update, Reset, ResetAppBuilds and resetmanifests pass
 * their work to the service instance that the constructor receives.
 */
using ControlService.DataBaseContext;
using ControlService.Models;
using ControlService.Models.Builds;
using ControlService.Modules.Download;
using ControlService.Modules.Registry;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ControlService.Web.Model;
using SysProcess = System.Diagnostics.Process;
using ControlService;
using System.IO;
using System;

namespace ControlService.Web
{
    using Agent = ControlService.Web.Model.Agent;

    [ApiController]
    [Route("api/[controller]")]
    public class BuildsController : ControllerBase
    {
        private readonly RegistryService _registryService;
        public BuildsController(RegistryService registryService)
        {
            _registryService = registryService;
        }
        [HttpGet]
        [Route("List/{guid}")]
        public IEnumerable<ArtifactManifest> List(string guid)
        {
            // A guid that is not an integer returns null rather than an empty list, so callers
            // must handle both results.
            if (!int.TryParse(guid, out int intguid))
            {
                return null;
            }
            // The query stays lazy and runs only when the response is serialized, so it reflects
            // ManifestList as it stands at that moment.
            return RegistryService.ManifestList.Where(b => b.Description.Aid == intguid);
        }
        [HttpPost]
        [Route("List/{guid}")]
        public IEnumerable<ArtifactManifest> List(string guid, [FromBody] List<Agent> agents)
        {
            if (!int.TryParse(guid, out int intguid))
            {
                return null;
            }
            // ToList at the end of the query runs the filter inside this using block, while
            // dataContext is still in use. Returning the lazy query would run it only after the
            // block ends.
            using (var dataContext = Startup.dataContext)
            {
                // Отображаем только те сборки, которые установлены на подключённых агентах
                return RegistryService.ManifestList.Where(b => {
                    try
                    {
                        // Each manifest is matched to its application by comparing Gid with the
                        // manifest's Aid. A manifest with no such application is excluded.
                        var application = dataContext.Applications.FirstOrDefault(a => a.Gid == b.Description.Aid);
                        if (application == null)
                        {
                            return false;
                        }
                        if (application.Type == "VoxelGame")
                        {
                            return b.Description.Aid == intguid; // Возвращает сборки для игр на вокселях в любом случае
                        }
                        // Example: for intguid 5 and an application whose Path is "x", the
                        // manifest is kept only if every agent has key "x" with a non-empty
                        // version list. All returns true for an empty agents list, so then every
                        // matching build is kept. A null agents list throws, and the catch below
                        // excludes the manifest.
                        return b.Description.Aid == intguid && agents.All(a => a.InstalledVersions.Any(p => p.Key == application.Path && p.Value?.Count > 0)); // Возвращает сборки для игр нативных игр в случае, если их нашли на хосте
                    }
                    catch (Exception)
                    {
                        // Any failure for one manifest, such as a null Description, drops only
                        // that manifest and not the whole request.
                        return false;
                    }
                }).ToList();
            }
        }
        [HttpGet]
        [Route("Get/{id}")]
        public ArtifactManifest Get(int id) 
        {
            return RegistryService.ManifestList.FirstOrDefault(bld => bld.Id == id);
        }
        [HttpPost]
        [Route("Update")]
        public async Task<bool> Update([FromBody]ArtifactManifest build)
        {
            // The method is marked async but never awaits, so it runs synchronously and returns
            // the service's result as an already completed task.
            return _registryService.UpdateBuild(build);
        }

        [HttpPost]
        [Route("Reset")]
        public async Task<bool> Reset([FromBody] ArtifactManifest build) 
        {
            // The false argument is fixed here, so this endpoint always uses the same ResetBuild
            // mode.
            return _registryService.ResetBuild(build, false);
        }
        [HttpPost]
        [Route("ResetAppBuilds")]
        public async Task<bool> ResetAppBuilds([FromBody] Application app)
        {
            return _registryService.ResetAppBuilds(app);
        }

        [HttpGet]
        [Route("resetmanifests")]
        public bool ResetManifests()
        {
            _registryService.RequestInitBuilds();
            // Returns true as soon as the request has been made, whatever the outcome of the
            // re-initialisation.
            return true;
        }
    }
}
