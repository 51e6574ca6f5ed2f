/*
 * Polls online agents on a timer for GPU load watcher logs, then stamps each entry with its
 * agent's name, address and GUID and with the location id and name fixed at construction.
 */
using ControlService.Models;
using ControlService.Modules.Location;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace ControlService.Modules;

public class GpuLoadWatcherService
{
    private readonly int _currentLocationGid;
    private readonly string _currentLocationName;

    public GpuLoadWatcherService(int currentLocationGid, string currentLocationName, int timeBetweenGpuCheck)
    {
        _currentLocationGid = currentLocationGid;
        _currentLocationName = currentLocationName;
        // The interval arrives in seconds and the timer takes milliseconds, so 5 becomes 5000; the
        // timer is started here, so polling begins as soon as the object exists.
        var timer = new System.Timers.Timer(timeBetweenGpuCheck * 1000);
        timer.Elapsed += Push;
        timer.Start();
    }

    /// <summary>
    /// Runs on each timer tick with the timer's default auto-reset, so a pass that outlasts the
    /// interval can overlap the next one.
    /// </summary>
    private void Push(object sender, ElapsedEventArgs e)
    {
        var logs = new List<GpuProcessInfo.GpuProcessInfo>();
        // Offline agents are filtered out before any are queried.
        foreach (var agent in LocationService.Agents.Values.Where(ag => ag.Client.Online))
        {
            var agentTestLog = agent.Client.GetGpuLoadWatcherLogs();
            // Agents that return null or no entries are skipped.
            if (agentTestLog == null || agentTestLog.Count == 0) continue;

            foreach (var gpuTestLog in agentTestLog)
            {
                gpuTestLog.AgentName = agent.Model.Name;
                gpuTestLog.AgentIP = agent.Model.Addr;
                gpuTestLog.AgentGUID = agent.Model.Guid.ToString();
                gpuTestLog.LocationGid = _currentLocationGid;
                gpuTestLog.LocationName = _currentLocationName;
            }

            logs.AddRange(agentTestLog);
        }
    }
}
