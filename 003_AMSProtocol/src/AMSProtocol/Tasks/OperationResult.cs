using System;
using System.Diagnostics;

namespace AMSproto.Tasks
{
    public class OperationResult<T>
    {
        public int Id { get; set; }
        public bool Success { get; set; }
        public TaskStatus Status { get; set; } = TaskStatus.TODO;
        public string Description { get; set; } = string.Empty;
        public T FinalResult { get; set; }
        public int LocationGid { get; set; } = -1;
        public AMSprotocol.Tasks.OperationType OperationType { get; set; } = AMSprotocol.Tasks.OperationType.Unknown;
        public string Error { get; set; } = string.Empty;
        public DateTime CreatedTime { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Hidden from the debugger view, so the value appears only through CompletedTime; it stays
        /// default(DateTime) until set.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime _completedTime = default(DateTime);

        public DateTime CompletedTime
        {
            get => _completedTime;
            set => _completedTime = value;
        }
    }
}
