/*
 * Serves the api/Locations HTTP endpoints: reads location rows straight from a DataContext and
 * passes location, anchor-preset binding and tracker-preset changes on to LocationService. The
 * context comes from Startup.dataContext, not from the constructor parameters, so reads see
 * whatever context that static member holds. The current location is found by matching
 * Startup.CurrentLocationGid against each location's Gid. Full state is fetched by waiting on
 * StateService's task, and a separate GET route starts the JSON-to-database import.
 */
using ControlService.DataBaseContext;
using ControlService.Models;
using ControlService.Models.Anchor;
using ControlService.Models.State;
using ControlService.Modules;
using ControlService.Modules.Location;
using ControlService.Modules.State;
using ControlService.Web.Model;
using Talmetia.Model;

using MaMa;

using MaMa.Model;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Primitives;

using System.Collections.Generic;
using System.Linq;
using Location = ControlService.Models.Location;

namespace ControlService.Web
{
    [ApiController]
    [Route("api/[controller]")]
    public class LocationsController : ControllerBase
    {
        private readonly LocationService _locationService;
        private readonly StateService _stateService;
        private readonly DataContext _dataBaseContext;

        public LocationsController(LocationService locationService, StateService stateService)
        {
            _locationService = locationService;
            _stateService = stateService;
            // The context is not injected, so this controller and any other code reading
            // Startup.dataContext work through whatever object that member returns.
            _dataBaseContext = Startup.dataContext;
        }

        [HttpGet]
        [Route("List")]
        public IEnumerable<Location> List()
        {
            return _dataBaseContext.Locations.ToList();
        }

        [HttpGet]
        [Route("Current")]
        public Location Current()
        {
            // Read on every call, so a change to the current location id takes effect on the next
            // request.
            int currentLocationGid = Startup.CurrentLocationGid;

            // If no location has that Gid, this returns null, which ASP.NET Core by default sends
            // as an empty 204 response.
            return _dataBaseContext.Locations.FirstOrDefault(l => l.Gid == currentLocationGid);
        }

        [HttpPost]
        [Route("Set")]
        public void Set([FromBody] Location location)
        {
            _locationService.SetLocation(location, false);
        }

        [HttpPost]
        [Route("AddAnchorPresetBinding")]
        public void AddAnchorPresetBinding([FromBody] AnchorPresetBinding anchorPresetBinding)
        {
            _locationService.AddAnchorPresetBinding(anchorPresetBinding);
        }

        [HttpPost]
        [Route("RemoveAnchorPresetBinding")]
        public void RemoveAnchorPresetBinding([FromBody] AnchorPresetBinding anchorPresetBinding)
        {
            _locationService.RemoveAnchorPresetBinding(anchorPresetBinding);
        }

        [HttpPost]
        [Route("UpdateAnchorPresetBinding")]
        public void UpdateAnchorPresetBinding([FromBody] AnchorPresetBinding anchorPresetBinding)
        {
            _locationService.UpdateAnchorPresetBinding(anchorPresetBinding);
        }

        [HttpPost]
        [Route("UpdateTrackerPreset")]
        public void UpdateTrackerPreset([FromBody] DefaultTrackersPresets defaultTrackersPreset)
        {
            _locationService.UpdateTrackingPreset(defaultTrackersPreset);
        }

        [HttpPost]
        [Route("AddTrackerPreset")]
        public void AddTrackerPreset([FromBody] DefaultTrackersPresets defaultTrackersPreset)
        {
            _locationService.AddTrackingPreset(defaultTrackersPreset);
        }

        [HttpPost]
        [Route("RemoveTrackerPreset")]
        public void RemoveTrackerPreset([FromBody] DefaultTrackersPresets defaultTrackersPreset)
        {
            _locationService.RemoveTrackingPreset(defaultTrackersPreset);
        }

        [HttpGet]
        [Route("getfullstate")]
        public FullState GetFullState()
        {
            // Result blocks the request thread until the state task finishes; a failure in that
            // task surfaces as an AggregateException.
            return _stateService.GetFullState().Result;
        }

        /// <summary>
        /// data filling into database from Json
        /// </summary>
        [HttpGet]
        [Route("parsejsonToDB")]
        public void ParsejsonToDB()
        {
            // Each GET to this route runs the import again.
            _locationService.ParseDataFromJsonToDatabase();
            
        }
    }
}
