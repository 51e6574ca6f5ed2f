/*
 * Collects hardware health-check reports from agents and pushes the finished results to
 * LocationService. A request puts a Pending entry, keyed by agent guid, into _hcReports and
 * (re)starts a 7.5 s polling timer. The daily request runs at start-up and whenever an agent comes
 * online; an on-demand one can also be made. Each tick asks the agent whether its report is done,
 * marking the entry Ready with the report, or Error after a minute. Each Ready restarts a 6.5 s
 * one-shot timer that hands the whole dictionary to LocationService.UpdateHealthCheckReports, so a
 * burst of completions gives one update.
 */
using ControlService.Models;
using ControlService.Modules.Location;
using HTTPProtorol.Models.HealthCheck;
using System.Collections.Concurrent;
using System.Timers;
using Serilog;

namespace ControlService.Modules.HealthCheck
{
    public class HealthCheckService
    {
        private static readonly ILogger log = Log.ForContext<HealthCheckService>();
        /// <summary>
        /// Intervals in milliseconds: the report poll runs every 7.5 s, and the push runs 6.5 s
        /// after the last report became Ready.
        /// </summary>
        private static int _reportsCheckTimerTick = 7500;
        private static int _fullstateUpdateTimerTick = 6500;

        private readonly LocationService _locationService;
        /// <summary>
        /// Latest request state per agent guid; a new request replaces the entry and nothing here
        /// removes entries.
        /// </summary>
        private Dictionary<Guid, HTTPProtorol.Models.HealthCheck.SystemComponentsViewModel> _hcReports = new Dictionary<Guid, HTTPProtorol.Models.HealthCheck.SystemComponentsViewModel>();
        private readonly object _hcReportsLock = new object();
        private System.Timers.Timer _reportCheckTimer = new System.Timers.Timer(_reportsCheckTimerTick);
        private System.Timers.Timer _fullstateUpdateTimer = new System.Timers.Timer((_fullstateUpdateTimerTick));

        public HealthCheckService(LocationService locationService)
        {
            _locationService = locationService;

            try
            {
                // The task is discarded so the constructor does not wait; the daily run itself is
                // queued with Task.Run inside.
                _ = ExecuteDailyReportGeneration();
            }
            catch (Exception)
            {
            }

            // Each agent that comes online gets its own daily report request.
            _locationService.AgentOnlineChangedUp += GenerateDailyReportOnAgentSync;

            _reportCheckTimer.Elapsed += IsReportReady;
            _fullstateUpdateTimer.Elapsed += InvokeFullstateUpdate;
        }


        public Dictionary<Guid, HTTPProtorol.Models.HealthCheck.SystemComponentsViewModel> GetHealthCheckReports()
        {
            // Returns the live dictionary that the timers update, not a snapshot, and reads it
            // without taking the lock.
            return _hcReports;
        }


        public async Task ExecuteDailyReportGeneration()
        {
            // The Task.Run result is discarded, so the returned task completes at once, before any
            // agent has been asked.
            _ =Task.Run(GenerateDailyReportOnAgentsAsync);
        }
        public async Task<bool> GenerateDailyReportOnAgentsAsync()
        {
            bool success = true;
           
            // Agents are handled one at a time, and offline agents get an Error entry without any
            // request. Example: with three agents, one offline and two succeeding, the result is
            // still false.
            foreach (var kvp in LocationService.Agents)
            {
                if (kvp.Value.Client.Online){
                    var agentSuccess = await GenerateDailyReportOnAgent(this, kvp.Key);
                    if (!agentSuccess)
                    {
                        success = false;
                    }
                }
                else
                {
                    lock (_hcReportsLock)
                    {
                    _hcReports[kvp.Key] = new HTTPProtorol.Models.HealthCheck.SystemComponentsViewModel()
                    {
                        RequestTime = DateTime.Now,

                        Status = HTTPProtorol.Models.HealthCheck.HealthCheckStatus.Error.ToString()
                    };
                    }
                    success = false;
                }
            }
            return success;
        }

        public void GenerateDailyReportOnAgentSync(object? sender, Guid guid)
        {
            _ = Task.Run(() => GenerateDailyReportOnAgent(sender, guid));
        }

        public async Task<bool> GenerateDailyReportOnAgent(object? sender, Guid guid)
        {
            try
            {
                var agentWrapper = LocationService.Agents[guid];
                // Sends the Server role when the agent has one, otherwise the string "Default"; a
                // Client role is not used on this path.
                var role = agentWrapper.Model.Roles.FirstOrDefault(r => r == AgentRole.Server) ?? "Default";
                await agentWrapper.Client.CreateDailyHealthCheck(role);
                // Reached only after the request completes, so a failed request, or an unknown
                // guid (which throws from the indexer), stores no Pending entry and returns false.
                AddReportToStorage(guid);
                return true;
            }
            catch (Exception ex)
            {
                log.Error($"An error occurred while generating daily report for agent {guid}: {ex.Message}");
                return false;
            }
        }

        public async void CreateNewReport(Guid guid)
        {
            var agentWrapper = LocationService.Agents[guid];

            var role = agentWrapper.Model.Roles.FirstOrDefault(r => r == AgentRole.Server || r == AgentRole.Client) ?? "Default";

            // Not awaited: the Pending entry is stored at once whether or not the request later
            // succeeds, so a failed request shows up only as the one-minute Error.
            _ = Task.Run(() => agentWrapper.Client.CreateHealthCheck(role));

            AddReportToStorage(guid);
        }

        private void IsReportReady(Object? source, ElapsedEventArgs e)
        {
            lock (_hcReportsLock)
            {
            // Status is changed below on the same value objects while this lazy query is being
            // enumerated; only Pending entries are visited.
            var pendingHealthCheckReports = _hcReports.
                Where(_kvp => _kvp.Value?.Status == HTTPProtorol.Models.HealthCheck.HealthCheckStatus.Pending.ToString() && _kvp.Value != null);

            foreach (var kvp in pendingHealthCheckReports)
            {
                try
                {
                    var agentWrapper = LocationService.Agents[kvp.Key];
                    if (agentWrapper.Client.CheckReportCompletion())
                    {
                        _hcReports[kvp.Key].Status = HTTPProtorol.Models.HealthCheck.HealthCheckStatus.Ready.ToString();
                        _hcReports[kvp.Key].HealthCheckReport = agentWrapper.Client.GetHealthCheckReport();
                        StartFullstateUpdateTimer();
                    }
                    else
                    {
                        // Measured from RequestTime with a strict comparison. If polling started
                        // with the request, the tick at 60 s does not qualify, and the ninth tick,
                        // near 67.5 s, marks the entry Error.
                        if ((DateTime.Now - _hcReports[kvp.Key].RequestTime).TotalMinutes > 1)
                        {
                            _hcReports[kvp.Key].Status = HTTPProtorol.Models.HealthCheck.HealthCheckStatus.Error.ToString();
                        }
                    }
                }catch(Exception)
                {
                    // A failure for one agent, such as a guid no longer in Agents, is logged and
                    // the loop moves on; that entry stays Pending and is tried again on the next
                    // tick.
                    log.Error("Something wrong with report check");
                }
            }

            // The poll keeps running while any entry is Pending and stops itself once none is.
            if (!_hcReports.Values.Any(viewModel => viewModel?.Status == HealthCheckStatus.Pending.ToString()))
            {
                _reportCheckTimer.Stop();
            }
            }
        }

        private void InvokeFullstateUpdate(Object? source, ElapsedEventArgs e)
        {
            // Stopped first so the timer fires once per start and works as a debounce.
            _fullstateUpdateTimer.Stop();

            // Passes the shared dictionary itself, outside _hcReportsLock.
            _locationService.UpdateHealthCheckReports(_hcReports);
        }

        private void AddReportToStorage(Guid guid)
        {
            lock (_hcReportsLock)
            {
            _hcReports[guid] = new HTTPProtorol.Models.HealthCheck.SystemComponentsViewModel()
            {
                RequestTime = DateTime.Now,

                Status = HTTPProtorol.Models.HealthCheck.HealthCheckStatus.Pending.ToString()
            };
            }

            StartReportCheckTimer();
        }

        private void StartReportCheckTimer()
        {
            if (!_reportCheckTimer.Enabled)
            {
                _reportCheckTimer.Start();
            }
            else
            {
                // Calling Stop and then Start on a System.Timers.Timer resets the countdown, so a
                // tick that was due soon is pushed back by a full interval.
                _reportCheckTimer.Stop();
                _reportCheckTimer.Start();
            }
        }

        private void StartFullstateUpdateTimer()
        {
            if (!_fullstateUpdateTimer.Enabled)
            {
                _fullstateUpdateTimer.Start();
            }
            else
            {
                _fullstateUpdateTimer.Stop();
                _fullstateUpdateTimer.Start();
            }
        }

        public string GenerateHtmlFromReport(Guid guid)
        {
            // Expects a Ready entry, because HealthCheckReport is filled in only when
            // IsReportReady sees completion; a guid with no entry throws KeyNotFoundException.
            HTTPProtocol.Models.HealthCheck.SystemComponents r = _hcReports[guid].HealthCheckReport;
            var htmlBuilder = new System.Text.StringBuilder();
            htmlBuilder.Append("<!DOCTYPE html><html lang='en'><head><meta charset='UTF-8'><meta name='viewport' content='width=device-width, initial-scale=1.0'><title>Computer Model Information</title><style>table {border-collapse: collapse;} th, td {border: 1px solid black; padding: 8px;}</style></head><body>");
            htmlBuilder.Append("<h1>Computer Model Information</h1>");
            htmlBuilder.Append("<table><tr><th>Key</th><th>Value</th></tr>");
            AppendRow(htmlBuilder, "guid", r.Guid);
            AppendRow(htmlBuilder, "created", r.Created);
            AppendRow(htmlBuilder, "gpuModel", r.GPUModel);
            AppendRow(htmlBuilder, "cpuModel", r.CPUModel);
            AppendRow(htmlBuilder, "motherboardModel", r.MotherboardModel);
            AppendRow(htmlBuilder, "raMqty", r.RAMqty + " GB");
            AppendRow(htmlBuilder, "firewallStatus", r.FirewallStatus ? "Enabled" : "Disabled");

            // One row per disk; a SMARTStatus of true prints Healthy and false prints Warning.
            foreach (var disk in r.BuildsFolderSpace)
            {
                AppendRow(htmlBuilder, "Builds Folder Space", $"Disk: {disk.Name}<br/>" +
                    $"Total: {disk.TotalSpace}GB<br/>" +
                    $"Free: {disk.FreeSpace}GB<br/>" +
                    $"SMART Status: {(disk.SMARTStatus ? "Healthy" : "Warning")}");
            }

            foreach (var disk in r.Disks)
            {
                AppendRow(htmlBuilder, "Disk", $"Name: {disk.Name}<br/>" +
                    $"Total: {disk.TotalSpace}GB<br/>" +
                    $"Free: {disk.FreeSpace}GB");
            }

            foreach (var netCard in r.NetCards)
            {
                AppendRow(htmlBuilder, "Network Card", $"Name: {netCard.Name}<br/>" +
                    $"Max Speed: {netCard.MaxSpeed} Mb/s");
            }

            foreach (var error in r.Errors)
            {
                AppendRow(htmlBuilder, "Error", error);
            }

            foreach (var error in r.Warnings)
            {
                AppendRow(htmlBuilder, "Warning", error);
            }

            htmlBuilder.Append("</table>");
            htmlBuilder.Append("</body></html>");

            return htmlBuilder.ToString();
        }

        /// <summary>
        /// Overload resolution picks this version for string arguments; values of other types go to
        /// the generic version and are formatted by interpolation.
        /// </summary>
        private void AppendRow(System.Text.StringBuilder html, string key, string value)
        {
            html.Append($"<tr><td>{key}</td><td>{value}</td></tr>");
        }

        private void AppendRow<T>(System.Text.StringBuilder html, string key, T value)
        {
            html.Append($"<tr><td>{key}</td><td>{value}</td></tr>");
        }
    }
}
