/*
 * Keeps the booked remote machines with their booking deadlines and raises events as those
 * deadlines approach or pass. Add records a machine and its end time, and ExtendBooking moves an
 * existing end time later. Unbook asks the Booker to release the machine, drops it from Machines
 * and BookedTo, and reports the matching AMS agent. A one-second timer checks a copy of BookedTo
 * taken under _sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using AMSproto.RemoteMachine;
using ControlService.Models;
using ControlService.Modules.Location;
using AgentWrapper = ControlService.Models.AgentWrapper;

namespace ControlService.Modules.AMS;

using Agent = ControlService.Models.Agent;

internal class Registry : IDisposable
{
    public Dictionary<int, DateTime> BookedTo { get; private set; }
    public Dictionary<int, int> BookedFor { get; private set; }
    public List<RemoteMachine> Machines { get; private set; }

    private readonly System.Timers.Timer _timer;
    private readonly Booker _booker;
    private readonly Serilog.ILogger log = Serilog.Log.ForContext<Registry>().ForContext("Location", Startup.CurrentLocationGid);
    
    public event EventHandler<int> OnBookTimeRunningOut;
    public event EventHandler<int> OnBookTimeElapsed;
    public event EventHandler<Agent> OnMachineUnbooked;
    
    /// <summary>
    /// Deadlines within this many minutes of now count as running out.
    /// </summary>
    private readonly int MINUTES_TO_RUNNING_OUT = 2;
    private readonly object _sync = new object();

    public Registry(Booker booker)
    {
        _booker = booker;
        // Restore runs before the collections exist and only writes a log line.
        Restore();

        BookedTo = new Dictionary<int, DateTime>();
        BookedFor = new Dictionary<int, int>();
        Machines = new List<RemoteMachine>();

        _timer = new System.Timers.Timer(1000);
        _timer.Elapsed += OnTimerTick;
        _timer.AutoReset = true;
        _timer.Start();
    }

    private void OnTimerTick(object source, ElapsedEventArgs e)
    {
        // Example: a deadline 90 seconds away is under two minutes, so OnBookTimeRunningOut fires.
        // Once the deadline is reached, OnBookTimeElapsed fires on every tick until the machine is
        // removed.
        DateTime runningOut = DateTime.Now + new TimeSpan(0, MINUTES_TO_RUNNING_OUT, 0);

        Dictionary<int, DateTime> snapshot;
        // The copy lets handlers call Unbook or ExtendBooking, which take _sync and change
        // BookedTo, without disturbing this loop.
        lock (_sync)
            snapshot = new Dictionary<int, DateTime>(BookedTo);

        foreach (int rm in snapshot.Keys)
        {
            if (snapshot[rm] <= DateTime.Now)
            {
                OnBookTimeElapsed?.Invoke(this, rm);
            }
            else
                if (snapshot[rm] < runningOut)
            {
                OnBookTimeRunningOut?.Invoke(this, rm);                
            }
        }
    }

    public void Restore()
    {
        log.Information("AMS: Registry restore completed");
    }

    public void ExtendBooking(int rmId, int minutes)
    {
        lock (_sync)
        {
            // Unknown ids are ignored. The minutes are added to the current deadline, not to the
            // present time.
            if (!BookedTo.ContainsKey(rmId))
                return;
            BookedTo[rmId] = BookedTo[rmId].AddMinutes(minutes);

            log.Information($"AMS: Machine {rmId} currently booked until {BookedTo[rmId]}");
        }
    }

    /// <summary>
    /// Always returns true; an id that is not in the registry is still sent to the Booker.
    /// </summary>
    public bool Unbook(int rmId)
    {
        log.Information($"AMS: Registry unbook rm {rmId}");
        _booker.Unbook(rmId);

        Machines.RemoveAll(rm => rm.Id == rmId);
        lock (_sync)
            BookedTo.Remove(rmId);

        // The notified agent is the AMS agent whose model id equals the machine id.
        AgentWrapper ams = LocationService.Agents.Values.Where(a => a.Model.Id == rmId && a.Model.IsAmsAgent).FirstOrDefault();
        if (ams != null)
            OnMachineUnbooked?.Invoke(this, ams.Model);

        log.Information($"AMS: Machine {rmId} unbooked");

        return true;
    }

    public void Add(RemoteMachine rm, DateTime bookedTo)
    {
        // A machine already present is not added again, but its deadline is still overwritten.
        if (!Machines.Exists(r => r.Id == rm.Id))
        {
            Machines.Add(rm);
        }

        lock (_sync)
            BookedTo[rm.Id] = bookedTo;
        log.Information($"AMS: Machine {rm.Id} added to registry");
    }

    public void Dispose()
    {
        log.Information("AMS: Registry dispose");
        _timer.Stop();
        _timer.Dispose();

        // Iterates over a copy because Unbook removes entries from Machines.
        foreach (RemoteMachine rm in Machines.ToList())
        {
            Unbook(rm.Id);
        }
    }
}
