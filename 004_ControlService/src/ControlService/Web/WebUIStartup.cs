/*
 * Configures the OWIN pipeline of the web host: request logging, open CORS, four static file
 * servers and then Web API. Web API gets convention routes for controllers, redirect routes for
 * known UI paths, and a camelCase, JSON-only formatter. Because the file servers run earlier in
 * the pipeline, Web API and its redirect routes see only requests that no static file answered.
 * The registry's downloaded builds folder and tracking folder are resolved here, so
 * RegistryService is created during startup.
 */
using Owin;
using System.IO;
using System.Net.Http.Headers;
using System.Net.Http.Formatting;
using Microsoft.Owin.StaticFiles;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin;
using System.Web.Http;
using Microsoft.Owin.Cors;
using Newtonsoft.Json.Serialization;
using ControlService.Modules.Registry;
using ControlService.Web;

namespace ControlService.Web
{
    public class WebUIStartup
    {
        public void Configuration(IAppBuilder app)
        {
            var config = new HttpConfiguration();

            // Routes are tried in the order added; this one matches api/controller/action with up
            // to two more segments, guid then id, both optional.
            config.Routes.MapHttpRoute(
              "FALApi", "api/{controller}/{action}/{guid}/{id}",
              new { id = RouteParameter.Optional, guid = RouteParameter.Optional }
          );

            // Its default names id, which the template lacks, so guid is required for this route.
            config.Routes.MapHttpRoute(
            name: "DefaultApi",
            routeTemplate: "api/{controller}/{action}/{guid}",
            defaults: new { id = RouteParameter.Optional }
          );
            // Carries up to seven values after the action in this fixed order; values can be left
            // off only from the end, so giving tracking requires every earlier segment to be
            // present.
            config.Routes.MapHttpRoute
           (
           name: "LaunchApi",
           routeTemplate: "api/{controller}/{action}/{playgroundId}/{buildId}/{type}/{timeStart}/{lang}/{tracking}/{appId}",
           defaults: new { playgroundId = RouteParameter.Optional, appId = RouteParameter.Optional, buildId = RouteParameter.Optional, lang = RouteParameter.Optional, timeStart = RouteParameter.Optional, type = RouteParameter.Optional, tracking = RouteParameter.Optional }
          );

            config.MapHttpAttributeRoutes();

            var oldUI = "oldui";

            // Each old UI page path gets a 301 to /oldui, whose file server can then answer with
            // its default file; for example, /oldui/settings/ams redirects to /oldui.
            config.Routes.MapHttpRoute(name: "Redirect", routeTemplate: oldUI + "/create", defaults: null, constraints: null, handler: new RedirectHandler { Prefix = oldUI });
            config.Routes.MapHttpRoute(name: "RedirectApps", routeTemplate: oldUI + "/apps", defaults: null, constraints: null, handler: new RedirectHandler { Prefix = oldUI });
            config.Routes.MapHttpRoute(name: "RedirectBuilds", routeTemplate: oldUI + "/builds", defaults: null, constraints: null, handler: new RedirectHandler { Prefix = oldUI });
            config.Routes.MapHttpRoute(name: "RedirectAgents", routeTemplate: oldUI + "/agents", defaults: null, constraints: null, handler: new RedirectHandler { Prefix = oldUI });
            config.Routes.MapHttpRoute(name: "RedirectLogin", routeTemplate: oldUI + "/login", defaults: null, constraints: null, handler: new RedirectHandler { Prefix = oldUI });
            config.Routes.MapHttpRoute(name: "RedirectHistory", routeTemplate: oldUI + "/history", defaults: null, constraints: null, handler: new RedirectHandler { Prefix = oldUI });
            config.Routes.MapHttpRoute(name: "Redirect1", routeTemplate: oldUI + "/settings", defaults: null, constraints: null, handler: new RedirectHandler { Prefix = oldUI });
            config.Routes.MapHttpRoute(name: "RedirectSettingsAgents", routeTemplate: oldUI + "/settings/agents", defaults: null, constraints: null, handler: new RedirectHandler { Prefix = oldUI });
            config.Routes.MapHttpRoute(name: "RedirectSettingsCommon", routeTemplate: oldUI + "/settings/common", defaults: null, constraints: null, handler: new RedirectHandler { Prefix = oldUI });
            config.Routes.MapHttpRoute(name: "RedirectSettingsUniverses", routeTemplate: oldUI + "/settings/universes", defaults: null, constraints: null, handler: new RedirectHandler { Prefix = oldUI });
            config.Routes.MapHttpRoute(name: "RedirectSettingsAms", routeTemplate: oldUI + "/settings/ams", defaults: null, constraints: null, handler: new RedirectHandler { Prefix = oldUI });
            config.Routes.MapHttpRoute(name: "RedirectSettingsSession", routeTemplate: oldUI + "/settings/session", defaults: null, constraints: null, handler: new RedirectHandler { Prefix = oldUI });
            config.Routes.MapHttpRoute(name: "RedirectSettingsStatistics", routeTemplate: oldUI + "/settings/statistics", defaults: null, constraints: null, handler: new RedirectHandler { Prefix = oldUI });
            config.Routes.MapHttpRoute(name: "RedirectSettingsMaMa", routeTemplate: oldUI + "/settings/matchmaking", defaults: null, constraints: null, handler: new RedirectHandler { Prefix = oldUI });
            config.Routes.MapHttpRoute(name: "RedirectSettingsSurface", routeTemplate: oldUI + "/settings/VideoSurface", defaults: null, constraints: null, handler: new RedirectHandler { Prefix = oldUI });
            // These new UI paths have no Prefix, so they redirect to the site root, which the
            // newui file server answers.
            config.Routes.MapHttpRoute(name: "RedirectnewUI", routeTemplate: "newui", defaults: null, constraints: null, handler: new RedirectHandler {});
            config.Routes.MapHttpRoute(name: "RedirectComputers", routeTemplate: "computers", defaults: null, constraints: null, handler: new RedirectHandler{ });
            config.Routes.MapHttpRoute(name: "RedirectSettingsnewUI", routeTemplate: "start_session", defaults: null, constraints: null, handler: new RedirectHandler    { });
            config.Routes.MapHttpRoute(name: "RedirectSettingsnewUIschedule", routeTemplate: "schedule", defaults: null, constraints: null, handler: new RedirectHandler    { });
            config.Routes.MapHttpRoute(name: "RedirectSettingsnewUIactive_session", routeTemplate: "active_session", defaults: null, constraints: null, handler: new RedirectHandler    { });
            config.Routes.MapHttpRoute(name: "RedirectSettingsnewUIabout", routeTemplate: "about", defaults: null, constraints: null, handler: new RedirectHandler    { });


            // Removing the XML formatter makes JSON the only response format; properties go out in
            // camelCase and without $id/$ref reference markers.
            config.Formatters.Remove(config.Formatters.XmlFormatter);
            var jsonMediaTypeFormatter = config.Formatters.JsonFormatter;
            jsonMediaTypeFormatter.SerializerSettings.PreserveReferencesHandling = Newtonsoft.Json.PreserveReferencesHandling.None;
            jsonMediaTypeFormatter.SerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();

            // Old UI files come from the static folder under /oldui; unknown file types are not
            // served here, unlike on the other three servers.
            var fileServerOptionsOldUI = new FileServerOptions
            {
                EnableDirectoryBrowsing = true,
                FileSystem = new PhysicalFileSystem("static"),
                EnableDefaultFiles = true,
                RequestPath = new PathString("/" + oldUI)
            };
            // With no RequestPath, the new UI is served from the site root.
            var fileServerOptionsNewUI = new FileServerOptions
            {
                EnableDirectoryBrowsing = true,
                FileSystem = new PhysicalFileSystem("newui"),
                EnableDefaultFiles = true
            };
            fileServerOptionsNewUI.StaticFileOptions.ServeUnknownFileTypes = true;
            // The builds folder is created if missing before it becomes the root of /builds.
            if (!Directory.Exists(RegistryService.Instance.DownloadedBuildsPath))
            {
                Directory.CreateDirectory(RegistryService.Instance.DownloadedBuildsPath);
            }
            // Directory browsing is on for all four servers, so a folder without a default file is
            // answered with a listing of its contents.
            var fileServerOptionsBuilds = new FileServerOptions
            {
                EnableDirectoryBrowsing = true,
                FileSystem = new PhysicalFileSystem(RegistryService.Instance.DownloadedBuildsPath),
                EnableDefaultFiles = true,
                RequestPath = new PathString("/builds")
            };
            // The tracking root is the path returned by CreateDirectoriesForTrackingIni, waited
            // for by blocking on Result during startup.
            var fileServerOptionsTracking = new FileServerOptions
            {
                EnableDirectoryBrowsing = true,
                FileSystem = new PhysicalFileSystem(RegistryService.Instance.CreateDirectoriesForTrackingIni().Result),
                EnableDefaultFiles = true,
                RequestPath = new PathString("/downloadtrackingini")
            };
            fileServerOptionsTracking.StaticFileOptions.ServeUnknownFileTypes = true;
            fileServerOptionsBuilds.StaticFileOptions.ServeUnknownFileTypes = true;

            // Logging comes first so it records every request and sees exceptions from all later
            // stages; CorsOptions.AllowAll accepts any origin, method and header.
            app.Use(typeof(LoggingMiddleware));
            app.UseCors(CorsOptions.AllowAll);
            app.UseFileServer(fileServerOptionsOldUI);
            app.UseFileServer(fileServerOptionsNewUI);
            app.UseFileServer(fileServerOptionsBuilds);
            app.UseFileServer(fileServerOptionsTracking);

            app.UseWebApi(config);
        }
    }

}
