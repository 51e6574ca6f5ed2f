/*
 * Links remote machines from the AMS backend to the location's agents and keeps a local pool of
 * machines that are reported but not in use. Booking requests go through the Booker, and results
 * arrive as RabbitMQ messages. HandleRabbitMQMessage passes book results back to the Booker, whose
 * callback OnMachineBooked records each machine in the Registry and raises OnCatchAgent with a new
 * or rebound Agent. The pool _bookedRemoteMachines maps each idle machine to the time it was
 * pooled; a 60-second timer reconciles it with the backend and unbooks entries idle past the
 * configured timeout. BookForAgent takes machines from the pool and UnbindRMFromAgent returns
 * them, and each change is broadcast through AMSTasksChanged and RMsChanged.
 */
using System.Timers;
using AMSprotocol.Tasks;
using ControlService.Models.AMS;
using ControlService.Modules.Location;
using ControlService.Modules.RabbitMQ;
using ControlService.Modules.Sessions;
using ControlService.Modules.WebSocket;
using ControlService.Web.Model;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using RabbitMQ.Client.Events;

namespace ControlService.Modules.AMS
{
    using global::AMS.API;
    using AMSproto.RemoteMachine;
    using AMSproto.Tasks;
    using DataBaseContext;
    using Models;
    using Models.Settings;
    using Serilog;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    public class Service : IDisposable
    {
        /// <summary>
        /// Every log entry from this service carries the current location gid as the Location
        /// property.
        /// </summary>
        private readonly ILogger log =
            Serilog.Log.ForContext(typeof(Service)).ForContext("Location", Startup.CurrentLocationGid);
        private readonly DataContext _dataBaseContext;
        private readonly Registry _registry;
        private readonly Booker _booker;
        private int _maxMachinesCount = 0;
        /// <summary>
        /// Read from the database on every access, so it needs at least one settings row; with
        /// none, FirstOrDefault yields null and the property access throws.
        /// </summary>
        private AmsSettings _amsSettings => _dataBaseContext.SettingsItems.FirstOrDefault().AmsSettings;
        /// <summary>
        /// Idle pool of machines with the time each was pooled or last returned. Every access locks
        /// this dictionary itself, and ClearAMSRMsByTimeout compares the stored time against the
        /// unbook timeout.
        /// </summary>
        private Dictionary<RemoteMachine, DateTime> _bookedRemoteMachines = new Dictionary<RemoteMachine, DateTime>();

        /// <summary>
        /// Timer period in seconds; Init multiplies it by 1000 to get 60000 ms.
        /// </summary>
        private readonly int _secondsBtwCheckMachines = 60;
        private RabbitMQClient _rabbit;
        private readonly LocationService _locationService;
        private readonly SessionService _sessionService;
        public event EventHandler<Agent> OnCatchAgent;
        public event EventHandler<Agent> OnDisposeAgent;
        public event EventHandler AMSTasksChanged;
        public event EventHandler RMsChanged;
        /// <summary>
        /// Static, so it is shared by all instances, and each call to Init replaces it.
        /// </summary>
        private static System.Timers.Timer _checkUnusedAmsMachinesTimer;
        
        /// <summary>
        /// Booker callback for completed bookings. Each machine is registered with an expiry five
        /// minutes ahead and mapped to the playground. When an agent is given, only the first
        /// machine in the list is handled: it is bound to that agent and the method returns.
        /// </summary>
        private void OnMachineBooked(List<RemoteMachine> rms, int playgroundGid, AgentWrapper agent)
        {
            if (rms == null) return;

            foreach (var rm in rms)
            {
                log.Information($"RemoteMachine {rm.Name} booked");
                _registry.Add(rm, DateTime.Now.AddMinutes(5));
                _registry.BookedFor[rm.Id] = playgroundGid;
                if (agent != null)
                {
                    OnCatchAgent?.Invoke(this, BindRMToAgent(rm, agent));
                    return;
                }

                OnCatchAgent?.Invoke(this, ToAgent(rm, playgroundGid));
            }
        }
        
        public Service(LocationService locationService, SessionService sessionService)
        {
            log.Information("AMSService initialization");
            _dataBaseContext = Startup.dataContext;
            // The Booker is given OnMachineBooked as its callback, and the Registry is built on
            // that Booker, so the Booker must exist first.
            _booker = new Booker(OnMachineBooked);
            _registry = new Registry(_booker);
            _locationService = locationService;
            _sessionService = sessionService;
        }
        
        /// <summary>
        /// Leaves the database context, Booker, Registry and services unset, so members that use
        /// them fail on an instance built this way.
        /// </summary>
        public Service()
        {
            log.Information("AMSService initialization");
            log.Information("AMSService init DONE");
        }

        public void Init()
        {
            // RabbitMQ setup runs in the background and Init does not wait for it; booking results
            // are only received once the client has been created.
            Task.Run(()=>InitRabbitMQ());
            // The static AMS API is configured before the timer starts, because the status
            // requests in CheckUnusedAmsAgents depend on it.
            global::AMS.API.RequestMethod.Init(_amsSettings.Token, _amsSettings.ServiceUrl, _amsSettings.ServicePort, _amsSettings.ServiceProtocol);
            
            _checkUnusedAmsMachinesTimer = new System.Timers.Timer(_secondsBtwCheckMachines * 1000);
            _checkUnusedAmsMachinesTimer.Elapsed += OnTimedEvent;
            _checkUnusedAmsMachinesTimer.AutoReset = true;
            _checkUnusedAmsMachinesTimer.Enabled = true;
            // Runs the first reconcile right away instead of waiting for the first 60-second tick.
            Task.Run(() => CheckUnusedAmsAgents());
            log.Information("AMSService init DONE");
        }

        /// <summary>
        /// Contains no await, so it runs synchronously inside the Task.Run. It returns false and
        /// logs the exception when the client cannot be constructed.
        /// </summary>
        private async Task<bool> InitRabbitMQ()
        {
            using var dataContext = Startup.dataContext;
            var amsSettings = dataContext.SettingsItems.FirstOrDefault().AmsSettings;

            try
            {
                _rabbit = new RabbitMQClient(
                    amsSettings.ServiceUrl,
                    amsSettings.RabbitServicePort,
                    amsSettings.Login,
                    amsSettings.Password,
                    amsSettings.VirtualServiceHost,
                    $"amslocation{Startup.CurrentLocationGid}",
                    false);

                // Incoming messages are routed to HandleRabbitMQMessage only after the client
                // constructor has succeeded.
                _rabbit.MessageRecieved += HandleRabbitMQMessage;


                return true;
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Returns a list of registry machines whose BookedFor entry equals the given playground
        /// id.
        /// </summary>
        public IEnumerable<RemoteMachine> Get(int playgroundId)
        {
            var gotten = _registry.Machines
                .Where(m => _registry.BookedFor[m.Id] == playgroundId).ToList();
            
            return gotten;
        }

        /// <summary>
        /// Polls every 200 ms until the Booker has no pending tasks for the playground, then
        /// returns its machines. With the default 300 s that is up to 1500 polls, and null is
        /// returned on timeout. The sleep comes first, so even a playground with nothing pending
        /// waits 200 ms.
        /// </summary>
        public List<RemoteMachine> WaitForAllBookings(int playgroundId, int timeOutSecs = 300)
        {
            int timeOutMsecs = timeOutSecs * 1000;
            int elapsedTime = 0;
            int delayTime = 200;

            do
            {
                Thread.Sleep(delayTime);
                
                if (_booker.Count(playgroundId) == 0)
                {
                    return Get(playgroundId).ToList();
                }

                elapsedTime += delayTime;

            }while (elapsedTime < timeOutMsecs);
            return null;
        }

        public BookResult Book(int count, int playgroundGid)
        {
            return _booker.Book(count, playgroundGid);
        }

        /// <summary>
        /// After the request is queued, the task list and the pool are broadcast so clients see the
        /// pending booking.
        /// </summary>
        public BookResult BookRMForAgent(AgentWrapper agent)
        {
            var res = _booker.BookForAgent(agent);
            UpdateAmsTasks();
            UpdateRMs();
            return res;
        }

        /// <summary>
        /// Refuses when any started session includes the agent, and this check runs before the
        /// agent lookup. It also refuses when no AMS agent has that id or the agent has no machine.
        /// Otherwise the registry unbooks the machine and both lists are broadcast.
        /// </summary>
        public bool Unbook(int agentId)
        {
            var agent = LocationService.Agents.Values.FirstOrDefault(ag => ag.Model.IsAmsAgent && ag.Model.Id == agentId);
            var sessions = _sessionService.GetSessions();
            foreach (var session in sessions)
            {
                if (session != null && session.State == SessionState.Started && session.AllAgents.Any(a => a.Id == agentId))
                {
                    log.Information($"UnbookMachine, cannot unbook machine for agent {agentId}, session is running");
                    return false;
                }
            }
            
            if (agent == null)
            {
                log.Information($"UnbookMachine, cannot find agent with id {agentId}");
                return false;
            }

            if (agent.Model?.RemoteMachine == null)
            {
                log.Information($"UnbookMachine, agent id {agentId} no remote machine");
                return false;
            }
            
            var res = _registry.Unbook(agent.Model.RemoteMachine.Id);
            UpdateAmsTasks();
            UpdateRMs();
            return res;
        }

        /// <summary>
        /// Returns each AMS agent's machine to the local pool; nothing is unbooked at the backend.
        /// </summary>
        public void UnbookAll()
        {
            var rms = LocationService.Agents.Values.Where(a => a.Model.IsAmsAgent).ToList();
            foreach (var agent in rms)
            {
                UnbindRMFromAgent(agent.Model.Id);
            }
            UpdateRMs();
        }

        public void CancelTasks(int playgroundId)
        {
            _booker.Cancel(playgroundId, -1);
        }

        /// <summary>
        /// Value cached by the last GetAmsLocationStatus call; it stays 0 until one succeeds.
        /// </summary>
        public int GetMaxMachinesBookCount()
        {
            return _maxMachinesCount;
        }

        /// <summary>
        /// Pending booker tasks are cancelled before the Registry and Booker are disposed.
        /// </summary>
        public void Dispose()
        {
            log.Information("AMS: Service dispose");
            _booker.CancelAll();
            _registry.Dispose();
            _booker.Dispose();
        }

        /// <summary>
        /// Extends a registry expiry by the given seconds, and negative values shorten it. Ids with
        /// no expiry entry are ignored.
        /// </summary>
        public void Prolongate(int rmId, int seconds)
        {
            if (!_registry.BookedTo.ContainsKey(rmId))
                return;
            _registry.BookedTo[rmId] = _registry.BookedTo[rmId].AddSeconds(seconds);
        }

        /// <summary>
        /// Book results go to the Booker, which may in turn call OnMachineBooked. For each unbooked
        /// machine it disposes the matching AMS agent, tells the Booker, and drops the machine from
        /// the pool. Both lists are broadcast whatever the operation type.
        /// </summary>
        public void HandleRabbitMQMessage( object sender,string msg)
        {
            var operation = JsonConvert.DeserializeObject<OperationResult<List<RemoteMachine>>>(msg);
            // A JSON payload of null deserializes to null and is only logged.
            if (operation == null)
            {
                log.Information("Error msg deserialization " + msg);
                return;
            }

            if (operation.OperationType == OperationType.Book)
            {
                _booker.HandleBookResult(operation);
            }
            if (operation.OperationType == OperationType.Unbook)
            {
                foreach (var rm in operation.FinalResult)
                {
                    var agent = LocationService.Agents.Values.FirstOrDefault(a => a.Model.AmsId == rm.Id && a.Model.IsAmsAgent);
                    if (agent != null)
                        OnDisposeAgent?.Invoke(this, agent.Model);
                    _booker.Task_OnUnbook(this, rm.Id);
                    lock (_bookedRemoteMachines)
                    {
                        var rmToRemove = _bookedRemoteMachines.FirstOrDefault(r => r.Key.Id == rm.Id).Key;
                        if (rmToRemove != null)
                            _bookedRemoteMachines.Remove(rmToRemove);
                    }
                } 
            }
            
            UpdateRMs();
            UpdateAmsTasks();
        }

        /// <summary>
        /// Blocks on the async request. A null or failed response yields an empty LocationStatus,
        /// and only a non-null response updates the cached maximum machine count.
        /// </summary>
        public LocationStatus GetAmsLocationStatus()
        {
            try
            {
                var request = new GetMachinesRequest();
                var locationStatus = request.GetAsync().Result;
                if (locationStatus == null)
                    return new LocationStatus();
                _maxMachinesCount = locationStatus.MachinesMaxAmount;

                return locationStatus;
            }
            catch (Exception e)
            {
                log.Warning($"Can`t get AMS location status. Exception: {e}");
                return new LocationStatus();
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread each period: reconcile with the backend first, then unbook
        /// machines idle past the timeout.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            CheckUnusedAmsAgents();
            ClearAMSRMsByTimeout();
        }
        /// <summary>
        /// Has no await, so it runs synchronously. Agents whose machine the backend no longer
        /// reports are unbound. Reported machines that are neither pooled nor used by any agent are
        /// added with the current time. Pool entries the backend no longer reports are dropped.
        /// Example: the backend reports A and B and an agent uses A, so B is pooled; if the next
        /// report lists only A, B is removed.
        /// </summary>
        public async Task CheckUnusedAmsAgents()
        {
            var locationStatus = GetAmsLocationStatus();
            var remoteMachines = locationStatus.RemoteMachines;

            var agentsWithRms = LocationService.Agents.Values.Where(ag => ag.Model.IsAmsAgent && ag.Model.RemoteMachine != null);
            lock (_bookedRemoteMachines)
            foreach (var agent in agentsWithRms)
            {
                var remoteMachine = agent.Model.RemoteMachine;

                // If the status request failed and the list is null, agents keep their machines,
                // but the clearing step below still empties the pool.
                if (remoteMachines != null)
                {
                    var agentRm = remoteMachines.FirstOrDefault(rm => rm.Guid == remoteMachine?.Guid);

                    if (agentRm == null)
                    {
                        // UnbindRMFromAgent puts the agent's machine into the pool, so it is
                        // removed right after. The nested lock is taken on the same thread, and
                        // Monitor locks are reentrant.
                        UnbindRMFromAgent(agent.Model.Id);
                        var rmToRemove = _bookedRemoteMachines.Keys.FirstOrDefault(rm => rm.Guid == remoteMachine?.Guid);
                        if (rmToRemove == null)
                            continue;
                        _bookedRemoteMachines.Remove(rmToRemove);
                    }
                }
           }

            lock (_bookedRemoteMachines)
            if (remoteMachines != null)
            {
                foreach (var remoteMachine in remoteMachines)
                {
                    var isRmBooked = _bookedRemoteMachines.FirstOrDefault(rm => rm.Key.Guid == remoteMachine.Guid).Key != null;
                    var isRmInUsing = LocationService.Agents.Values.FirstOrDefault(ag => ag.Model?.RemoteMachine?.Guid == remoteMachine.Guid) != null;
                    if (isRmBooked || isRmInUsing)
                        continue;
                    if (remoteMachine != null) _bookedRemoteMachines.Add(remoteMachine, DateTime.Now);
                }
            }

            lock (_bookedRemoteMachines)
            if (remoteMachines == null || remoteMachines.Count == 0)
            {
                _bookedRemoteMachines.Clear();
            }
            
            // Entries to drop are collected first because removing from a Dictionary while
            // enumerating it throws InvalidOperationException.
            var bookedToRemove = new List<RemoteMachine>();
            lock (_bookedRemoteMachines)
            foreach (var avaliable in _bookedRemoteMachines)
            {
                var machine = remoteMachines?.FirstOrDefault(rm => rm.Guid == avaliable.Key.Guid);
                if (machine != null)
                    continue;
                bookedToRemove.Add(avaliable.Key);
            }

            lock (_bookedRemoteMachines)
            foreach (var toRemove in bookedToRemove)
            {
                _bookedRemoteMachines.Remove(toRemove);
            }

            UpdateRMs();
        }
        /// <summary>
        /// Collects pool entries older than RmUnbookTimeoutMin minutes, then unbooks and removes
        /// them after enumeration ends. Example: with a 10-minute timeout, an entry pooled 12
        /// minutes ago is unbooked and one pooled 8 minutes ago stays.
        /// </summary>
        private void ClearAMSRMsByTimeout()
        {
            using var dataContext = Startup.dataContext;
            int heartBeatIntevalMin = dataContext.SettingsItems.FirstOrDefault().AmsSettings.RmUnbookTimeoutMin;

            List<RemoteMachine> remotes = new List<RemoteMachine>();
            lock (_bookedRemoteMachines)
            foreach (var rmHeart in _bookedRemoteMachines)
            {
                TimeSpan timeSpan = DateTime.Now - rmHeart.Value;
                if (timeSpan > TimeSpan.FromMinutes(heartBeatIntevalMin))
                {
                    remotes.Add(rmHeart.Key);
                }
            }
            foreach (var remote in remotes)
            {
                UnbookRM(remote.Id);
                lock (_bookedRemoteMachines)
                    _bookedRemoteMachines.Remove(remote);
            }
        }

        /// <summary>
        /// Unbooks through the Registry, then reconciles the pool (which broadcasts machines) and
        /// broadcasts tasks.
        /// </summary>
        public bool UnbookRM(int rmId)
        {
            var response = _registry.Unbook(rmId);
            CheckUnusedAmsAgents();
            UpdateAmsTasks();
            return response;
        }

        /// <summary>
        /// Builds a new client-role agent for a booked machine. A playgroundGid of 0 assigns every
        /// playground of the location; otherwise only the given one.
        /// </summary>
        public Agent ToAgent(RemoteMachine rm, int playgroundGid = 0)
        {
            Agent res = new Agent();

            // The next id is one above the highest existing agent id, or 1 when there are no
            // agents; for example, ids 3 and 7 give 8.
            int id = LocationService.Agents.Select(a => a.Value.Model.Id).DefaultIfEmpty(0).Max() + 1;
            res.Id = id;
            res.Name = rm.Name;
            res.Addr = rm.IpAddress;
            res.Port = rm.Port;
            if (res.PlaygroundGids == null)
                res.PlaygroundGids = new HashSet<int>();

            if (playgroundGid == 0)
            {
                var playgroundGids = _locationService.GetPlaygrounds().Select(p => p.Id).ToList();
                foreach (int gid in playgroundGids)
                {
                    res.PlaygroundGids.Add(gid);
                }
            }
            else
            {
                res.PlaygroundGids.Add(playgroundGid);
            }
            
            res.IsAmsAgent = true;
            res.AmsId = rm.Id;
            res.RemoteMachine = rm;
            res.Roles = new List<string>() { AgentRole.Client };
            return res;
        }

        /// <summary>
        /// Changes the wrapper's model in place. Id, name, roles and playgrounds are kept, and only
        /// the address, port and machine link change.
        /// </summary>
        public Agent BindRMToAgent(RemoteMachine rm, AgentWrapper agentwrapper)
        {
            var res = agentwrapper.Model;

            res.Addr = rm.IpAddress;
            res.Port = rm.Port;
            if (res.PlaygroundGids == null)
                res.PlaygroundGids = new HashSet<int>();

            res.IsAmsAgent = true;
            res.AmsId = rm.Id;
            res.RemoteMachine = rm;
            UpdateRMs();

            return res;
        }

        /// <summary>
        /// Reconciles first so the pool matches the backend. Server-role agents take a Game machine
        /// and others take a non-Game one. If the pool is empty or has no machine of the right
        /// type, a backend booking is requested and the result reports failure with the Booker's
        /// message; the machine arrives later through RabbitMQ.
        /// </summary>
        public AMSOperationResult BookForAgent(Guid agentGuid)
        {
            var agent = LocationService.Agents.Values.FirstOrDefault(ag => ag.Model.IsAmsAgent && ag.Model.Guid == agentGuid);
            if (agent.Model.RemoteMachine != null)
            {
                return new AMSOperationResult() {Result = $"{agent.Model.Name} already have RemoteMachine {agent.Model.RemoteMachine.InstanceName}", Success = false}; 
            }

            CheckUnusedAmsAgents();
            RemoteMachine availableRM;
            lock (_bookedRemoteMachines)
            if (_bookedRemoteMachines.Count == 0)
            {
                string error = BookRMForAgent(agent).Message;
                UpdateRMs();
                return new AMSOperationResult() {Result = error, Success = false};
            }
            else
            {
                // Placeholder only; both branches below overwrite it.
                availableRM = new RemoteMachine();
                if (agent.Model.Roles.Contains(AgentRole.Server))
                {
                    availableRM = _bookedRemoteMachines.FirstOrDefault(r => r.Key.Type == RemoteMachinesTypes.MachineType.Game).Key;
                }
                else
                {
                    availableRM = _bookedRemoteMachines.FirstOrDefault(r => r.Key.Type != RemoteMachinesTypes.MachineType.Game).Key;
                }

                if (availableRM == null)
                {
                    string error = BookRMForAgent(agent).Message;
                    UpdateRMs();
                    return new AMSOperationResult() {Result = error, Success = false};
                }

                // Removed from the pool so no other agent can take the same machine.
                _bookedRemoteMachines.Remove(availableRM);

                agent.Model.RemoteMachine = availableRM;
                agent.Model.Addr = availableRM.IpAddress;

                _locationService.UpdateAgent(agent.Model);
                UpdateRMs();
                return new AMSOperationResult()
                {
                    Result = $"Bind RM {availableRM.InstanceName} to {agent.Model.Name} from local storage",
                    Success = true
                };
            }
        }

        /// <summary>
        /// Puts the agent's machine back in the pool with a fresh timestamp, so the idle timeout
        /// counts from the unbind. The agent keeps no machine and its address becomes "0".
        /// </summary>
        public AMSOperationResult UnbindRMFromAgent(int agentId)
        {
            var agent = LocationService.Agents?.Values.FirstOrDefault(a => a.Model.Id == agentId);
            
            var unbooked = new RemoteMachine();

            lock (_bookedRemoteMachines)
            {
                var avaliableSameRM = _bookedRemoteMachines.Keys.FirstOrDefault(rm => rm.Guid == agent.Model.RemoteMachine?.Guid);
                // A machine already in the pool only has its timestamp refreshed; otherwise the
                // agent's machine, if any, is added.
                if (avaliableSameRM != null)
                {
                    unbooked = avaliableSameRM;
                    _bookedRemoteMachines[avaliableSameRM] = DateTime.Now;
                }
                else
                {
                    if (agent.Model.RemoteMachine != null) _bookedRemoteMachines[agent.Model.RemoteMachine] = DateTime.Now;
                }
            }
            
            agent.Model.RemoteMachine = null;
            agent.Model.Addr = "0";
            _locationService.UpdateAgent(agent.Model);
            UpdateRMs();
            return new AMSOperationResult()
            {
                Result = $"Unbind RM {unbooked?.Id} from {agent.Model.Name}. Placing RM to local storage",
                Success = true
            };
        }


        public List<AMSTask> GetAMSTasks(int playgroundGid = 0)
        {
            return _booker.GetAMSTasks(playgroundGid);
        }

        /// <summary>
        /// Returns a snapshot copied under the lock, so callers can enumerate it without holding
        /// the lock.
        /// </summary>
        public List<RemoteMachine> GetBookedRMs()
        {
            lock (_bookedRemoteMachines)
                return _bookedRemoteMachines.Keys.ToList();
        }
        /// <summary>
        /// Its signature matches EventHandler, so it can be subscribed to events. The WebSocket
        /// message is passed as the event arguments.
        /// </summary>
        private void UpdateAmsTasks(object sender = null, EventArgs eventArgs = null)
        {
            AMSTasksChanged?.Invoke(this, new WebSocketMessage<List<AMSTask>>()
            {
                Body = GetAMSTasks(),
                Type = MessageType.AMSTasks
            });
        }

        /// <summary>
        /// Sends the current pool snapshot to RMsChanged subscribers as a BookedRMs message.
        /// </summary>
        private void UpdateRMs(object sender = null, EventArgs eventArgs = null)
        {
            RMsChanged?.Invoke(this, new WebSocketMessage<List<RemoteMachine>>()
            {
                Body = GetBookedRMs(),
                Type = MessageType.BookedRMs
            });
        }
    }
}
