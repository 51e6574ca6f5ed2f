/*
 * Keeps a static registry of agent wrappers keyed by agent Guid in step with the database, and
 * reports every change to listeners through events whose arguments are WebSocket messages.
 * Initialize loads the stored agents into that registry and has to run before any method that
 * reads Agents. InitLocations, started by Init or by a user change, replaces the stored locations
 * and playgrounds with the fetched list and then picks the current location through SetLocation.
 * The agent create, update, insert and delete paths each rebuild a wrapper, raise AgentsChanged
 * and recompute the per-playground agent lists. Anchor and tracker presets are removed only by
 * clearing IsActive, and only active ones are broadcast.
 */
using Talmetia.API.Internal;
using AgentClient;
using AgentClient.Exceptions;
using ControlService.DataBaseContext;
using ControlService.Modules.Auth;
using ControlService.Modules.Registry;
using ControlService.Modules.Sessions;
using ControlService.Modules.WebSocket;
using ControlService.Models;
using ControlService.Models.AgentsScanner;
using ControlService.Models.Anchor;
using ControlService.Models.Settings;
using HTTPProtorol.Models.Config;
using HTTPProtorol.Models.HealthCheck;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Primitives;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Rewrite;
using TalmetiaLocation = Talmetia.Model.Location;
using TalmetiaPlayground = Talmetia.Model.Playground;
using Settings = ControlService.Models.Settings.Settings;
using System.Net.Mail;
using ControlService.Models.QRSS;
using Microsoft.Extensions.Logging;
using TimeoutException = AgentClient.Exceptions.TimeoutException;
using TalmetiaGlobalSettings = HTTPProtorol.Models.Config.TalmetiaGlobalSettings;
using Playground = ControlService.Models.Playground;

namespace ControlService.Modules.Location
{
    using Location = ControlService.Models.Location;
    using Agent = ControlService.Models.Agent;

    public class LocationService
    {
        /// <summary>
        /// The Location property is read from Startup.CurrentLocationGid once, when the instance is
        /// built, so later location switches do not change this tag.
        /// </summary>
        private readonly Serilog.ILogger log = Serilog.Log.ForContext<LocationService>().ForContext("Location", Startup.CurrentLocationGid);
        /// <summary>
        /// Static, so every instance shares one registry. It is null until Initialize runs, and
        /// Initialize replaces it with a new dictionary.
        /// </summary>
        public static Dictionary<Guid, AgentWrapper> Agents
        {
            get;
            private set;
        }

        private readonly ConfigService _configService;
        private readonly RegistryService _registryService;
        private readonly SessionService _sessionService;
        private readonly AuthService _authService;
        /// <summary>
        /// Used only when the default Server agent is created for a location that has no agents.
        /// </summary>
        private string _serverAgentAddr;

        /// <summary>
        /// Declared as a plain EventHandler but raised with a WebSocketMessage that carries the
        /// full agent list, so handlers have to cast the args to read it.
        /// </summary>
        public event EventHandler AgentsChanged;

        /// <summary>
        /// Relayed from each wrapper's OnAgentBecomesOnlineChangedUp, with that wrapper passed on
        /// as the sender.
        /// </summary>
        public event EventHandler<Guid> AgentOnlineChangedUp;

        /// <summary>
        /// Raised by UpdatePlaygroundsAgentsLists with a map from playground Gid to the agent
        /// states bound to it.
        /// </summary>
        public event EventHandler PlaygroundsAgentsChanged;

        public event EventHandler AgentsScannerInfoChanged;

        /// <summary>
        /// Raised by SetCurrentLocationGid and again by InitLocations, so one location switch made
        /// through InitLocations reaches listeners twice.
        /// </summary>
        public event EventHandler<WebSocketMessage<Models.Location>> LocationChanged;

        public event EventHandler<WebSocketMessage<Dictionary<Guid, SystemComponentsViewModel>>> HealthCheckReportsChanged;

        /// <summary>
        /// Raised only by InitLocations, after a successful import, with every stored location.
        /// </summary>
        public event EventHandler<WebSocketMessage<List<Models.Location>>> LocationsChanged;
        public event EventHandler AnchorPresetsChanged;
        public event EventHandler DefaultTrackersPresetsChanged;

        /// <summary>
        /// Wires session changes to the playground agent lists, user changes to a location reload,
        /// and registry init completion to the build-change handlers of server agents.
        /// </summary>
        public LocationService(ConfigService configService, RegistryService registryService, SessionService sessionService, AuthService authService, string serverAgentAddr)
        {
            _configService = configService;
            _registryService = registryService;
            _sessionService = sessionService;
            _authService = authService;

            _sessionService.SessionChanged += UpdatePlaygroundsAgentsLists;
            _authService.UserChanged += UserChanged;
            registryService.RegistryInitDone += SubscribeAgentsOnBuildsChange;
            
            _serverAgentAddr = serverAgentAddr;
        }

        /// <summary>
        /// Reads the first settings row and expects one to exist. A settings object that is null
        /// here fails on the next line before the registry is built.
        /// </summary>
        public void Initialize()
        {
            using DataContext _dataContext = Startup.dataContext;
            log.Information("LocationService initialization");
            Settings settings = _dataContext.SettingsItems.FirstOrDefault();

            // The retry options are set statically, so they apply to every agent client. They are
            // set before any wrapper is created.
            AgentClient.AgentClient.SetRequestOptions(settings.AgentClientRequestRetryCount, settings.AgentClientSecondsBtwRequestRetry);

            Agents = new Dictionary<Guid, AgentWrapper>();
            foreach (var item in _dataContext.Agents.ToList())
            {
                // Build paths are prepared on the model before a wrapper is made from it.
                item.InitBuildsPaths();

                AgentWrapper wrapper = new(item, _configService, _sessionService);

                // Runs in the background and is not awaited, so a slow or failing agent does not
                // hold up initialization.
                Task.Run(() => SaveTalmetiaGlobalSettings(wrapper));

                wrapper.OnAgentBecomesOnlineChangedUp += Wrapper_AgentOnlineChangedUp;

                // Only server-role agents report installed-version changes, and each such change
                // asks the registry to rebuild its build list.
                if (item.Roles.Contains(AgentRole.Server))
                {
                    wrapper.InstalledversionsChanged += Wrapper_InstalledversionsChanged;
                }

                // The indexer overwrites, so if two stored rows share a Guid the later row wins.
                Agents[item.Guid] = wrapper;
            }
            log.Information("LocationService init DONE");
        }

        /// <summary>
        /// Writes the Gid to both the settings row and the static Startup value so that persisted
        /// and in-memory state agree, saves, and optionally upserts the local playground settings
        /// before notifying listeners.
        /// </summary>
        private void SetCurrentLocationGid(Location location, DataContext _dataBaseContext, bool updatelocalsettings = true)
        {
            _dataBaseContext.SettingsItems.FirstOrDefault().CurrentlocationGid = location.Gid;
            Startup.CurrentLocationGid = location.Gid;
            _dataBaseContext.Locations.Update(location);
            _dataBaseContext.SaveChanges();

            if(updatelocalsettings == true)
            {
                SetLocalPlaygroundSettings(location, _dataBaseContext);
            }

            LocationChanged?.Invoke(this, new WebSocketMessage<Location>() { Body = location, Type = MessageType.Location });
        }

        /// <summary>
        /// Upserts one local settings row per playground, matched by Gid, and saves after each one.
        /// For playgrounds 4 and 7 where only 4 has a row, row 4 is refreshed through UpdateLocal
        /// and a new row is added for 7.
        /// </summary>
        private void SetLocalPlaygroundSettings(Location location, DataContext _dataBaseContext)
        {
            foreach (var plg in location.Playgrounds)
            {
                LocalPlaygroundSettings lplg = _dataBaseContext.LocalPlaygroundSettings.FirstOrDefault(lplg => lplg.Gid == plg.Gid);
                if (lplg == null)
                {
                    _dataBaseContext.LocalPlaygroundSettings.Add(new LocalPlaygroundSettings(plg));
                    _dataBaseContext.SaveChanges();
                }
                else
                {
                    lplg.UpdateLocal(plg);
                    _dataBaseContext.LocalPlaygroundSettings.Update(lplg);
                    _dataBaseContext.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Handler for the registry's init-done event. It attaches the installed-versions handler
        /// to every server-role wrapper already in the registry.
        /// </summary>
        private void SubscribeAgentsOnBuildsChange(object sender, EventArgs e)
        {
            foreach (AgentWrapper w in Agents.Values.Where(a => a.Model.Roles.Contains(AgentRole.Server)))
            {
                w.InstalledversionsChanged += Wrapper_InstalledversionsChanged;
            }
        }

        private void Wrapper_InstalledversionsChanged(object sender, EventArgs e)
        {
            _registryService.RequestInitBuilds();
        }

        private void Wrapper_AgentOnlineChangedUp(object sender, Guid guid)
        {
            AgentOnlineChangedUp?.Invoke(sender, guid);
        }

        /// <summary>
        /// InitLocations is not awaited here. It runs synchronously until its first await and
        /// finishes in the background.
        /// </summary>
        public void UserChanged(object sender, EventArgs e)
        {
            InitLocations();
        }

        public async Task Init()
        {
            await InitLocations();
        }

        /// <summary>
        /// Uses the name of the first agent whose Addr matches the IP exactly, and falls back to
        /// the raw IP when none matches. In both branches a status containing "done" in any case,
        /// such as "Download DONE", triggers a build rebuild.
        /// </summary>
        public void ComposeLoadMessage(string agentIp, string filename, string status)
        {
            foreach (AgentWrapper wrapper in Agents.Values)
            {
                if (wrapper.Model.Addr == agentIp)
                {
                    string mess = $"Agent {wrapper.Model.Name} {status} {filename}";
                    log.Information(mess);
                    if (status.ToLower().Contains("done"))
                    {
                        _registryService.RequestInitBuilds();
                    }
                    return;
                }
            }
            string message = $"Agent {agentIp} {status} {filename}";
            log.Information(message);

            if (status.ToLower().Contains("done"))
            {
                _registryService.RequestInitBuilds();
            }
        }

        /// <summary>
        /// Does nothing unless the settings row holds a user. A failed fetch is only logged and
        /// leaves the list empty, so the stored locations stay untouched.
        /// </summary>
        private async Task InitLocations()
        {
            using DataContext _dataBaseContext = Startup.dataContext;
            List<TalmetiaLocation> locations = new ();
            if (_dataBaseContext.SettingsItems.FirstOrDefault().User != null)
            {
                try
                {
                    locations = await new GetLocationListRequest(isSelectedLocation: true).GetAsync(forceRefresh: true);
                }
                catch (Exception ex)
                {
                    log.Warning(ex.Message);
                }

                // A null or empty result keeps the existing locations and playgrounds, and no
                // events are raised.
                if (locations != null && locations.Count > 0)
                {
                    var currentLocations = _dataBaseContext.Locations.ToList();
                    var currentPlaygrounds = _dataBaseContext.Playgrounds.ToList();
                    // All old locations and playgrounds are deleted and saved before the new ones
                    // are added, so the re-added rows with the same Id values do not clash with
                    // tracked old ones.
                    currentLocations.ForEach(l => _dataBaseContext.Locations.Remove(l));
                    currentPlaygrounds.ForEach(l => _dataBaseContext.Playgrounds.Remove(l));
                    await _dataBaseContext.SaveChangesAsync();
                    locations.ForEach(l =>
                    {
                        // Both Gid and Id come from the remote Id cast to int. Imported
                        // playgrounds start with empty agent lists, and local customisations are
                        // reapplied later through SetLocation.
                        _dataBaseContext.Locations.Add(
                            new Location
                            {
                                Gid = (int)l.Id,
                                Id = (int)l.Id,
                                Name = l.Name,
                                Playgrounds = l.Playgrounds.Select(pl => new Playground()
                                {
                                    Gid = (int)pl.Id,
                                    Id = (int)pl.Id,
                                    Name = pl.Name,
                                    Agents = new List<AgentsGuid>(),
                                    Type = pl.Type,
                                    TechSessionControl = pl.TechSessionControl,
                                    Token = pl.Token,
                                    IsNative = pl.IsNative
                                }).ToList()
                            });
                    });
                    _dataBaseContext.SaveChanges();
                    // Keeps the current Gid if it survived the import. Otherwise the single
                    // location is chosen only when exactly one exists. With two or more locations
                    // and no match, newCurLocation stays null, so SetLocation returns at once
                    // while LocationChanged still fires with a null body.
                    Location newCurLocation = _dataBaseContext.Locations.FirstOrDefault(l => l.Gid == Startup.CurrentLocationGid);
                    if (newCurLocation == null && _dataBaseContext.Locations.Count() == 1)
                    {
                        newCurLocation = _dataBaseContext.Locations.FirstOrDefault();
                    }
                    // restoreLocalSettings is true, so when the Gid is unchanged the stored local
                    // playground settings are laid over the freshly imported playgrounds.
                    SetLocation(newCurLocation, true);
                    LocationChanged?.Invoke(this, new WebSocketMessage<Location>() { Body = newCurLocation, Type = MessageType.Location });

                    LocationsChanged?.Invoke(this, new WebSocketMessage<List<Location>>()
                    {
                        Body = _dataBaseContext.Locations.ToList(),
                        Type = MessageType.Locations
                    });
                }
            }
        }

        /// <summary>
        /// Copies agents, playground customisations and web settings from the config service into
        /// the database. It expects the location and every listed playground to already exist
        /// there, since it updates them without checking for null.
        /// </summary>
        public void ParseDataFromJsonToDatabase()
        {
            using DataContext _dataBaseContext = Startup.dataContext;
            List<Agent> agents = _configService.Agents.Items().ToList();
            // Ids are zeroed before UpdateRange. With a store-generated key, EF Core tracks such
            // entities as added, so they are inserted with new keys.
            agents.ForEach(l => l.Id = 0);
            _dataBaseContext.Agents.UpdateRange(agents);
            _dataBaseContext.SaveChanges();

            OldLocation location = _configService.Location.Item();
            Location newLocation = _dataBaseContext.Locations.Include(l => l.Playgrounds).FirstOrDefault(l => l.Gid == location.Gid);

            foreach (OldPlayground oldplg in location.Playgrounds)
            {
                Playground newPlg = oldplg.GetNewStyle();
                Playground pgrnd = _dataBaseContext.Playgrounds.FirstOrDefault(p => p.Gid == newPlg.Gid);
                pgrnd.Childs = newPlg.Childs;
                pgrnd.CustomName = newPlg.CustomName;
                pgrnd.IsChild = newPlg.IsChild;
                pgrnd.Type = newPlg.Type;
                pgrnd.Agents = newPlg.Agents;
                pgrnd.TechSessionControl = newPlg.TechSessionControl;
                pgrnd.UseCustomIcon = newPlg.UseCustomIcon;
                pgrnd.UseCustomName = newPlg.UseCustomName;
                // A null DefaultTrackingType in the old data keeps the value already stored, while
                // every other field is overwritten.
                pgrnd.DefaultTrackingType = newPlg.DefaultTrackingType ?? pgrnd.DefaultTrackingType;
                pgrnd.IsPromoAvaliable = newPlg.IsPromoAvaliable;
                pgrnd.AnchorPresetID = newPlg.AnchorPresetID;
                _dataBaseContext.SaveChanges();
            }
            // The location is reloaded after the playground edits so the local settings copy
            // reflects the saved values.
            newLocation = _dataBaseContext.Locations.Include(l => l.Playgrounds).FirstOrDefault(l => l.Gid == location.Gid);
            SetLocalPlaygroundSettings(newLocation, _dataBaseContext);
            WebSettings settings = _configService.Settings.Item();
            Settings dbSettings = _dataBaseContext.SettingsItems.FirstOrDefault();

            // User and login date are cleared before copying, so the migrated settings carry no
            // login and InitLocations skips its fetch until a user is set.
            settings.User = null;
            settings.LoginDate = null;

            dbSettings.UpdateByWeb(settings);
            _dataBaseContext.SettingsItems.Update(dbSettings);
            _dataBaseContext.SaveChanges();

            _dataBaseContext.HMDBindList.UpdateRange(settings.HMDBindList);
            _dataBaseContext.SaveChanges();

            // The video surface settings are forced to Id 1 so that Update targets that single
            // row.
            settings.VideoSurfaceSettings.Id = 1;
            _dataBaseContext.VideoSurfaceSettingsList.Update(settings.VideoSurfaceSettings);
            _dataBaseContext.SaveChanges();

            _dataBaseContext.QRSStoPlaygroundBindList.UpdateRange(settings.QRSStoPlaygroundBindList);
            _dataBaseContext.SaveChanges();
        }

        /// <summary>
        /// Null does nothing. A new Gid switches the location without writing local settings. The
        /// same Gid with restoreLocalSettings false re-saves the location and refreshes local
        /// settings. The same Gid with true lays the stored local settings over the playgrounds and
        /// saves.
        /// </summary>
        public void SetLocation(Location location, bool restoreLocalSettings = false)
        {
            using DataContext _dataBaseContext = Startup.dataContext;

            if (location == null)
            {
                return;
            }

            if (location.Gid != Startup.CurrentLocationGid)
            {
                SetCurrentLocationGid(location, _dataBaseContext, false);
                // A default Server agent is created only when the registry is empty and the
                // location has playgrounds. The agent is bound to the first playground.
                if (Agents.Count == 0 && location.Playgrounds.Count() > 0)
                {
                    CreateDefaultServerAgent(location.Playgrounds);
                }
            }
            else {
                if (restoreLocalSettings == false)
                {
                    SetCurrentLocationGid(location, _dataBaseContext, true);
                    return;
                }
                else
                {
                    foreach (Playground plg in location.Playgrounds)
                    {
                        var tmp_playground = _dataBaseContext.LocalPlaygroundSettings.Where(tmp => tmp.Gid == plg.Gid).FirstOrDefault();
                        if (tmp_playground == null)
                        {
                            // Playgrounds with no local row keep the values they arrived with.
                            continue;
                        }
                        plg.Childs = tmp_playground.Childs;
                        plg.IsChild = tmp_playground.IsChild;
                        plg.UseCustomIcon = tmp_playground.UseCustomIcon;
                        plg.UseCustomName = tmp_playground.UseCustomName;
                        plg.CustomName = tmp_playground.CustomName;
                        plg.IsPromoAvaliable = tmp_playground.IsPromoAvaliable;
                        plg.DefaultTrackingType = tmp_playground.DefaultTrackingType;
                        // The stored anchor preset is checked against the active presets before
                        // use, so a preset that was removed meanwhile is replaced.
                        plg.AnchorPresetID = SetAnchorPresetID(tmp_playground.AnchorPresetID);
                    }
                }
                _dataBaseContext.Locations.Update(location);
                _dataBaseContext.SaveChanges();                
            }
        }

        /// <summary>
        /// With active preset IDs [3, 5], an input of -1 gives 3, an input of 7 gives 3, and an
        /// input of 5 gives 5. With no active presets the input is returned unchanged, including
        /// -1.
        /// </summary>
        public int SetAnchorPresetID(int AnchorPressetID)
        {
            using DataContext _dataBaseContext = Startup.dataContext;

            var anchorPresetsID_list = _dataBaseContext.AnchorPresetBindings.Where(ap => ap.IsActive).Select(ap => ap.ID).ToList();

            if (anchorPresetsID_list.Count > 0 && AnchorPressetID == -1)
            {
                return anchorPresetsID_list.FirstOrDefault(); 
            }

            if (anchorPresetsID_list.Contains(AnchorPressetID) == false && anchorPresetsID_list.Count > 0)
            {
                return anchorPresetsID_list.FirstOrDefault();
            }
            else
            {
                return AnchorPressetID;
            }
        }

        /// <summary>
        /// Returns null when no stored location matches the current Gid. Each playground is paired
        /// with its current session, which may be whatever GetCurrentSession returns for a
        /// playground without one.
        /// </summary>
        public IList<Web.Model.Playground> GetPlaygrounds()
        {
            using DataContext _dataBaseContext = Startup.dataContext;
            Location location = _dataBaseContext.Locations.Include(c => c.Playgrounds).FirstOrDefault(l => l.Gid == Startup.CurrentLocationGid);
            return location?.Playgrounds?.Select(pg =>
            {
                Models.Session session = _sessionService.GetCurrentSession(pg.Gid);
                return new Web.Model.Playground(pg, session);
            }).ToList();
        }

        /// <summary>
        /// An agent whose ToAgentState throws is left out of the list instead of failing the whole
        /// call.
        /// </summary>
        public List<Web.Model.Agent> LoadAllAgents()
        {
            List<Web.Model.Agent> result = new();
            foreach (var item in Agents.Values)
            {
                try
                {
                    result.Add(item.ToAgentState());
                }
                catch
                {

                }
            }

            return result;
        }

        /// <summary>
        /// The optional parameters let this serve both as the SessionChanged handler and as a
        /// direct call.
        /// </summary>
        public void UpdatePlaygroundsAgentsLists(object source = null, EventArgs obj = null)
        {
            using DataContext _dataBaseContext = Startup.dataContext;
            Dictionary<int, List<Web.Model.Agent>> result = new();
            IQueryable<Playground> playgrounds = _dataBaseContext.Playgrounds.Where(p => p.LocationItem.Gid == Startup.CurrentLocationGid);
            if (playgrounds == null)
            {
                return;
            }

            try
            {
                foreach (Playground playground in playgrounds)
                {
                    // An agent bound to several playgrounds appears in each of their lists.
                    result.Add(playground.Gid, Agents.Values.Where(a => a.IsBelongToPlayground(playground.Gid)).Select(a => a.ToAgentState()).ToList());
                }

                PlaygroundsAgentsChanged?.Invoke(this, new WebSocketMessage<Dictionary<int, List<Web.Model.Agent>>>()
                {
                    Body = result,
                    Type = MessageType.PlaygroundsAgents
                });
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Returns false if the agent is already bound. Otherwise it adds the Gid to the model of
        /// the wrapper registered under the same Guid, which may not be the instance passed in.
        /// Nothing here saves to the database.
        /// </summary>
        public bool BindAgentToPlayground(AgentWrapper agent, int playgroundGid)
        {
            if (agent.IsBelongToPlayground(playgroundGid))
                return false;

            Agents.Values.FirstOrDefault(ag => ag.Model.Guid == agent.Model.Guid).Model.PlaygroundGids.Add(playgroundGid);
            UpdatePlaygroundsAgentsLists();

            return true;
        }

        /// <summary>
        /// Clears every playground binding on both the passed wrapper and the registered one, and
        /// always returns true.
        /// </summary>
        public bool UnBindAgentFromPlayground(AgentWrapper agent)
        {
            agent.Model.PlaygroundGids.Clear();
            Agents.Values.FirstOrDefault(ag => ag.Model.Guid == agent.Model.Guid).Model.PlaygroundGids.Clear();
            UpdatePlaygroundsAgentsLists();

            return true;
        }

        /// <summary>
        /// CreateAgent first adds and saves a blank agent. The fields are then filled in, and
        /// UpdateAgent rebuilds its wrapper, persists it and pushes settings to the agent. The
        /// caller must pass a non-empty list.
        /// </summary>
        private void CreateDefaultServerAgent(List<Playground> playgrounds)
        {
            Agent rootAgent = CreateAgent();
            rootAgent.Name = "Server";
            rootAgent.Addr = _serverAgentAddr;
            int playgroundGid = playgrounds.FirstOrDefault().Gid;
            rootAgent.PlaygroundGids = new HashSet<int>
            {
                playgroundGid,
            };
            rootAgent.Roles.Add(AgentRole.Server);
            rootAgent.Roles.Add(AgentRole.Admin);
            UpdateAgent(rootAgent);
        }

        /// <summary>
        /// The device id is the Token of the first of the agent's playgrounds that has one. If none
        /// has a token, a warning is logged and sent to the UI, and the settings are still sent
        /// with a null id.
        /// </summary>
        public async Task<bool> SaveTalmetiaGlobalSettings(AgentWrapper agent)
        {
            using DataContext _dataBaseContext = Startup.dataContext;
            string nativePlaygroundDeviceId = null;
            if (agent.Model.PlaygroundGids != null)
            {
                nativePlaygroundDeviceId = _dataBaseContext.Playgrounds
                    .FirstOrDefault(p => agent.Model.PlaygroundGids.Contains(p.Gid) && p.Token != null)?.Token;
            }

            if(nativePlaygroundDeviceId == null)
            {
                log.Error("Playgrounds for " + agent.Model.Name + " not found");
                SendMessage(MessageWidgetType.Warning, "Playgrounds for " + agent.Model.Name + " not found");
            }

            // The URL stays empty unless the local option in the settings row is enabled.
            string mmUrl = string.Empty;
            MaMaSettings mamaSettings = _dataBaseContext.SettingsItems.FirstOrDefault().MaMaSettings;
            if (mamaSettings.EnableLocalMM)
            {
                mmUrl = mamaSettings.MMLocalUrl;
            }

            TalmetiaGlobalSettings talmetiaGlobalSettings = new(agent.Model.Guid.ToString(), nativePlaygroundDeviceId, mmUrl);
            // Blocks on the client call and returns its result. The method awaits nothing, so it
            // runs synchronously on the caller's thread.
            bool result = agent.Client.SaveTalmetiaGlobalSettings(talmetiaGlobalSettings).Result;
            return result;
        }

        public void UpdateHealthCheckReports(Dictionary<Guid, SystemComponentsViewModel> hcReports)
        {
            HealthCheckReportsChanged?.Invoke(this, new WebSocketMessage<Dictionary<Guid, SystemComponentsViewModel>>()
            {
                Body = hcReports,
                Type = MessageType.HealthCheckReportsChanged
            });
        }

        public void UpdateAgentsScannerInfo(AgentsScannerInfo agentsScannerInfo)
        {
            AgentsScannerInfoChanged.Invoke(this, new WebSocketMessage<AgentsScannerInfo>()
            {
                Body = agentsScannerInfo,
                Type = MessageType.AgentsScannerInfoChanged
            });
        }

        /// <summary>
        /// Wraps the text as a string message and sends it through the static WebSocketService.
        /// </summary>
        private void SendMessage(MessageWidgetType widgetType, string text)
        {
            Message message = new(widgetType, text);
            WebSocketService.SendMessage(new WebSocketMessage<Message>()
            {
                Type = MessageType.StringMessage,
                Body = message
            });
        }

        /// <summary>
        /// Returns null if the generated Guid is already registered. The wrapper is registered
        /// before the save, and listeners are notified after it.
        /// </summary>
        public Agent CreateAgent()
        {
            using DataContext _dataBaseContext = Startup.dataContext;
            Agent agent = new();
            if (agent.Guid.Equals(Guid.Empty))
            {
                agent.Guid = Guid.NewGuid();
            }

            if (Agents.ContainsKey(agent.Guid))
            {
                // Такого быть не должно
                return null;
            }

            AgentWrapper wrapper = new AgentWrapper(agent, _configService, _sessionService);
            wrapper.OnAgentBecomesOnlineChangedUp += Wrapper_AgentOnlineChangedUp;
            if (agent.Roles.Contains(AgentRole.Server))
            {
                wrapper.InstalledversionsChanged += Wrapper_InstalledversionsChanged;
            }

            Agents[agent.Guid] = wrapper;
            _dataBaseContext.Agents.Add(agent);
            _dataBaseContext.SaveChanges();

            AgentsChanged?.Invoke(this, new WebSocketMessage<List<Web.Model.Agent>>()
            {
                Body = LoadAllAgents(),
                Type = MessageType.AgentsList
            });

            UpdatePlaygroundsAgentsLists();
            // Not awaited. The push runs on the current thread and its result is ignored.
            SaveTalmetiaGlobalSettings(wrapper);

            return agent;
        }

        /// <summary>
        /// Replaces the wrapper for an existing agent with one built from the new model, and
        /// returns false when the Guid is unknown.
        /// </summary>
        public bool UpdateAgent(Agent agent)
        {
            using DataContext _dataBaseContext = Startup.dataContext;

            // Нужно для перевалидации клиента.

            AgentWrapper oldAgent = Agents.GetValueOrDefault(agent.Guid, null);
            if (oldAgent == null)
            {
                return false;
            }

            // The old wrapper is disposed before its replacement is created.
            oldAgent.Dispose();

            // The stored key is carried over so that Update targets the existing row.
            agent.Id = oldAgent.Model.Id;
            AgentWrapper wrapper = new(agent, _configService, _sessionService);
            wrapper.OnAgentBecomesOnlineChangedUp += Wrapper_AgentOnlineChangedUp;
            AgentClient.AgentClient agentClient = wrapper.Client;
            // Read without tracking, so it gives the previously saved paths without putting a
            // second tracked copy of this Guid in the context.
            var oldModel = _dataBaseContext.Agents.AsNoTracking().FirstOrDefault(a => a.Guid == agent.Guid);
            var oldPaths = oldModel?.BuildsPaths;

            // normalize root builds paths
            if (agent.BuildsPaths != null)
            {
                // Duplicates are dropped case-insensitively and the first spelling is kept, so
                // ["D:\B", "d:\b", "E:\C"] becomes ["D:\B", "E:\C"].
                var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                var normalized = new List<string>();

                foreach (var p in agent.BuildsPaths)
                {
                    if (seen.Add(p))
                    {
                        normalized.Add(p);
                    }
                }

                agent.BuildsPaths = normalized;
            }

            if (!AreBuildsPathsEqual(agent.BuildsPaths, oldPaths))
            {
                // Folders are created on the agent only when the path set changed. If creation
                // fails, the UI gets an error, the paths revert to the stored ones, and the
                // installed-versions handler is not attached even for a server-role agent.
                bool isBuildsFoldersOk = Task.Run(() => agentClient.CreateBuildsFolders(agent.BuildsPaths)).Result;
                if (!isBuildsFoldersOk)
                {
                    Message message = new(MessageWidgetType.Error, "Invalid builds directories: " + string.Join(", ", agent.BuildsPaths));
                    WebSocketService.SendMessage(new WebSocketMessage<Message>()
                    {
                        Type = MessageType.StringMessage,
                        Body = message
                    });
                    agent.BuildsPaths = oldPaths?.ToList() ?? new List<string>();
                } else if (agent.Roles.Contains(AgentRole.Server))
                {
                    wrapper.InstalledversionsChanged += Wrapper_InstalledversionsChanged;
                }
            }
            else if (agent.Roles.Contains(AgentRole.Server))
            {
                wrapper.InstalledversionsChanged += Wrapper_InstalledversionsChanged;
            }
            
            Agents[agent.Guid] = wrapper;
            agent.Roles = agent.Roles;
            // Any entity already tracked with this Guid is detached so that Update can attach the
            // new instance without an identity conflict.
            Agent local = _dataBaseContext.Agents.Local.FirstOrDefault(a => a.Guid == agent.Guid);
            if (local != null)
            {
                _dataBaseContext.Entry(local).State = EntityState.Detached;
            }
            _dataBaseContext.Agents.Update(agent);
            // The current agent settings are pushed to the agent before the database save.
            wrapper.Client.UpdateSettings(_configService.GetCurrentAgentSettings(agent));
            _dataBaseContext.SaveChanges();
            SaveTalmetiaGlobalSettings(wrapper);

            AgentsChanged?.Invoke(this, new WebSocketMessage<List<Web.Model.Agent>>()
            {
                Body = LoadAllAgents(),
                Type = MessageType.AgentsList
            });
            UpdatePlaygroundsAgentsLists();

            return true;
        }

        /// <summary>
        /// Null counts as empty. The comparison is ordinal and case-sensitive, and ignores order
        /// and duplicates, so ["A", "B"] equals ["B", "A", "A"], but ["A"] does not equal ["a"].
        /// </summary>
        private bool AreBuildsPathsEqual(IEnumerable<string> newPaths, IEnumerable<string> oldPaths)
        {
            var newSet = new HashSet<string>(newPaths ?? Enumerable.Empty<string>());
            var oldSet = new HashSet<string>(oldPaths ?? Enumerable.Empty<string>());

            return newSet.SetEquals(oldSet);
        }

        /// <summary>
        /// Registers a wrapper only in memory, with no database write. No installed-versions
        /// handler is attached, whatever the roles are. It always returns true.
        /// </summary>
        public bool InsertAgent(Agent agent)
        {
            AgentWrapper oldAgent = Agents.GetValueOrDefault(agent.Guid, null);
            if (oldAgent != null)
            {
                oldAgent.Dispose();
            }
            AgentWrapper wrapper = new(agent, _configService, _sessionService);
            wrapper.OnAgentBecomesOnlineChangedUp += Wrapper_AgentOnlineChangedUp;
            Agents[agent.Guid] = wrapper;
            AgentsChanged?.Invoke(this, new WebSocketMessage<List<Web.Model.Agent>>()
            {
                Body = LoadAllAgents(),
                Type = MessageType.AgentsList
            });
            UpdatePlaygroundsAgentsLists();

            return true;
        }

        /// <summary>
        /// An unknown Guid still causes the agent and playground lists to be broadcast. A known one
        /// is removed from the registry and the database before its client is disposed.
        /// </summary>
        public void DeleteAgent(Guid guid)
        {
            using DataContext _dataBaseContext = Startup.dataContext;
            AgentWrapper wrapper = Agents.GetValueOrDefault(guid, null);
            if (wrapper != null)
            {
                Agents.Remove(guid);
                _dataBaseContext.Agents.Remove(wrapper.Model);
                _dataBaseContext.SaveChanges();
                wrapper.Client.Dispose();
            }

            AgentsChanged?.Invoke(this, new WebSocketMessage<List<Web.Model.Agent>>()
            {
                Body = LoadAllAgents(),
                Type = MessageType.AgentsList
            });

            UpdatePlaygroundsAgentsLists();
        }

        private void UpdateAnchorList()
        {
            using DataContext _dataBaseContext = Startup.dataContext;
            // Only active bindings are sent, which is what makes the soft removal below hide a
            // preset.
            List<AnchorPresetBinding> anchors = _dataBaseContext.AnchorPresetBindings.Where((Anchor) => Anchor.IsActive == true).ToList();

            AnchorPresetsChanged?.Invoke(this, new WebSocketMessage<List<AnchorPresetBinding>>()
            {
                Body = anchors,
                Type = MessageType.AnchorPresets
            });
        }

        public void AddAnchorPresetBinding(AnchorPresetBinding anchorPresetBinding)
        {
            using DataContext _dataBaseContext = Startup.dataContext;
            _dataBaseContext.AnchorPresetBindings.Add(anchorPresetBinding);
            _dataBaseContext.SaveChanges();
            UpdateAnchorList();
        }

        /// <summary>
        /// A soft delete: the row stays so IDs held in playground settings still resolve, but
        /// SetAnchorPresetID no longer offers it. An unknown ID returns without any broadcast.
        /// </summary>
        public void RemoveAnchorPresetBinding(AnchorPresetBinding anchorPresetBinding)
        {
            using DataContext _dataBaseContext = Startup.dataContext;
            var anchor = _dataBaseContext.AnchorPresetBindings.FirstOrDefault(anchore => anchore.ID == anchorPresetBinding.ID);
            if (anchor == null)
            {
                return;
            }
            anchor.IsActive = false;
            _dataBaseContext.SaveChanges();
            UpdateAnchorList();
        }

        /// <summary>
        /// Only Name is copied from the incoming binding. The list is broadcast even when no row
        /// matches.
        /// </summary>
        public void UpdateAnchorPresetBinding(AnchorPresetBinding anchorPresetBinding)
        {
            using DataContext _dataBaseContext = Startup.dataContext;
            var anchor = _dataBaseContext.AnchorPresetBindings.FirstOrDefault(anchore => anchore.ID == anchorPresetBinding.ID);
            if (anchor != null)
            {
                anchor.Name = anchorPresetBinding.Name;
                _dataBaseContext.SaveChanges();
            }           
            UpdateAnchorList();
        }

        private void UpdateTrackersPresetsList()
        {
            using DataContext _dataBaseContext = Startup.dataContext;
            // Only active tracker presets are sent, which is how the soft removal below hides one.
            List<DefaultTrackersPresets> DTP = _dataBaseContext.DefaultTrackersPresets.Where((Tracker) => Tracker.IsActive == true).ToList();

            DefaultTrackersPresetsChanged?.Invoke(this, new WebSocketMessage<List<DefaultTrackersPresets>>()
            {
                Body = DTP,
                Type = MessageType.DefaultTrackersPresets
            });
        }

        public void AddTrackingPreset(DefaultTrackersPresets trackingPreset)
        {
            using DataContext _dataBaseContext = Startup.dataContext;
            _dataBaseContext.DefaultTrackersPresets.Add(trackingPreset);
            _dataBaseContext.SaveChanges();
            UpdateTrackersPresetsList();
        }

        /// <summary>
        /// Clears IsActive instead of deleting. An unknown Id returns without any broadcast.
        /// </summary>
        public void RemoveTrackingPreset(DefaultTrackersPresets trackingPreset)
        {
            using DataContext _dataBaseContext = Startup.dataContext;
            var dtp = _dataBaseContext.DefaultTrackersPresets.FirstOrDefault(tracker => tracker.Id == trackingPreset.Id);
            if (dtp == null)
            {
                return;
            }
            dtp.IsActive = false;
            _dataBaseContext.SaveChanges();
            UpdateTrackersPresetsList();
        }

        /// <summary>
        /// Copies the preset name and the eight per-tracker fields. The list is broadcast even when
        /// no row matches the Id.
        /// </summary>
        public void UpdateTrackingPreset(DefaultTrackersPresets trackingPreset)
        {
            using DataContext _dataBaseContext = Startup.dataContext;
            var dtp = _dataBaseContext.DefaultTrackersPresets.FirstOrDefault(tracker => tracker.Id == trackingPreset.Id);
            if (dtp != null)
            {
                dtp.PresetName = trackingPreset.PresetName;
                dtp.RL = trackingPreset.RL;
                dtp.RH = trackingPreset.RH;
                dtp.RT = trackingPreset.RT;
                dtp.HD = trackingPreset.HD;
                dtp.LF = trackingPreset.LF;
                dtp.LH = trackingPreset.LH;
                dtp.LL = trackingPreset.LL;
                dtp.RF = trackingPreset.RF;
                _dataBaseContext.SaveChanges();
            }           
            UpdateTrackersPresetsList();
        }
    }
}
