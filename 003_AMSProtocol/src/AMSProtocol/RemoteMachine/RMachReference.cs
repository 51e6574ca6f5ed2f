/*
 * Describes one remote machine as a plain data object: its identity, network address, region and
 * data center, credentials, ownership, activity and readiness states, booking times and price.
 * Every property has an initializer, so a freshly constructed instance already carries usable
 * values before any field is filled in.
 */
using System;
using Newtonsoft.Json;

namespace AMSproto.RemoteMachine
{
    public class RemoteMachine
    {

        public int Id { get; set; }
        public string Name { get; set; } = "RM";
        public string InstanceName { get; set; } = String.Empty;
        public string IpAddress { get; set; } = "127.0.0.1";
        /// <summary>
        /// Each new instance draws its own random Guid, so default-constructed machines differ
        /// unless the value is overwritten.
        /// </summary>
        public Guid Guid { get; set; } = Guid.NewGuid();
        public int Port { get; set; } = 80;
        public Guid Region { get; set; } = Guid.Empty;
        public RemoteMachineCredentials RemoteMachineCredentials { get; set; } = new RemoteMachineCredentials();
        public Guid DataCenter { get; set; } = Guid.Empty;
        public OwningStatusType.OwningStatus OwningStatus { get; set; } = OwningStatusType.OwningStatus.Holded;
        public ActivityStatus ActivityStatus { get; set; } = ActivityStatus.Unknown;
        public StateStatus State { get; set; } = StateStatus.NOT_READY;
        public int CurrentLocationUsing { get; set; } = -1;
        public DateTime LastBookTime { get; set; } = DateTime.UtcNow;
        public DateTime LastUnBookTime { get; set; } = DateTime.UtcNow;
        public StopReasonType.StopReason LastStopReason { get; set; } = StopReasonType.StopReason.NeverUsed;
        public int Price { get; set; } = 1;
        public RemoteMachinesTypes.MachineType Type { get; set; } = RemoteMachinesTypes.MachineType.Game;

    }
}
