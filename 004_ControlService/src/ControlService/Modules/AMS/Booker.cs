/*
 * Tracks in-flight book and unbook tasks for remote machines and passes their outcomes to
 * subscribers. Book and BookForAgent create a Book task, wire its result to Book_OnResult, keep it
 * in _bookings and start it. When a task completes, Book_OnResult raises OnMachineBooked and the
 * per-machine action. HandleBookResult hands an incoming OperationResult to every tracked Book
 * with that task id and then drops them. Cancelling does not stop a task: Rollback rewires its
 * result so that machines from a later successful booking are unbooked instead of reported.
 * GetAMSTasks prunes entries older than _tasktimeout minutes, and Dispose waits on recent
 * unbookings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AMSproto.RemoteMachine;
using ControlService.Models;
using ControlService.Models.AMS;
using Microsoft.EntityFrameworkCore;
using OperationType = AMSprotocol.Tasks.OperationType;
using ControlService.Modules.AMS.Tasks;


namespace ControlService.Modules.AMS
{
    internal class Booker : IDisposable
    {
        public delegate void BookCallback(List<RemoteMachine> rm, int playgroundGid, AgentWrapper agent);
        public delegate void UnbookCallback(int rmId);

        /// <summary>
        /// Set only by the Action constructor and invoked once per booked machine, while
        /// OnMachineBooked gets the whole list in one call.
        /// </summary>
        public Action<RemoteMachine, int> OnMachineBookedAction { get; }
        public event BookCallback OnMachineBooked;
        public event UnbookCallback OnMachineUnbooked;
        public event EventHandler<int> OnBookingTimeout;

        readonly Serilog.ILogger log = Serilog.Log.ForContext<Booker>().ForContext("Location", Startup.CurrentLocationGid);

        private readonly List<Book> _bookings = new List<Book>();
        private readonly List<Unbook> _unbookings = new List<Unbook>();
        /// <summary>
        /// Age limit in minutes: GetAMSTasks drops tasks older than this, and Dispose waits at most
        /// this long after an unbooking was created.
        /// </summary>
        private int _tasktimeout = 2;

        /// <summary>
        /// Each constructor wires only one of the two booking callbacks, so the other stays empty
        /// unless subscribed later.
        /// </summary>
        public Booker(BookCallback bookCallback)
        {
            OnMachineBooked += bookCallback;
        }

        public Booker(Action<RemoteMachine, int> onMachineBooked)
        {
            OnMachineBookedAction = onMachineBooked;
        }


        public AMSproto.Tasks.BookResult Book(int count, int playgroundGid)
        {
            using DataBaseContext.DataContext dataContext = Startup.dataContext;
            // Playgrounds are looked up only under the current location; if that location is
            // absent the chain yields null and the call returns "Playground not Found".
            List<Playground> playgrounds = dataContext.Locations.Include(l => l.Playgrounds).FirstOrDefault(l => l.Gid == Startup.CurrentLocationGid)?.Playgrounds;
            Playground playground = playgrounds?.FirstOrDefault(p => p.Gid == playgroundGid);
            if (playground == null)
                return new AMSproto.Tasks.BookResult { Result = false, Message = "Playground not Found" };
            Book task = new Book(playgroundGid);
            task.OnResult += Book_OnResult; ;
            // On timeout the task is removed by its id and OnBookingTimeout reports the
            // playground, so a later Count for it no longer includes this task.
            task.OnTimeout += (object sender, int id) => {
                log.Information($"AMS: Book {id} are stopped");
                Book task = _bookings.FirstOrDefault(t => t.BookTaskId == id);
                if (task != null) _bookings.Remove(task);
                OnBookingTimeout?.Invoke(this, playgroundGid);
            };

            // Here the task is tracked before Start runs; BookForAgent tracks its task only after
            // Start returns.
            _bookings.Add(task);
            return task.Start(count);
        }

        public AMSproto.Tasks.BookResult BookForAgent(AgentWrapper agent)
        {
            using DataBaseContext.DataContext dataContext = Startup.dataContext;

            Book task = new Book(agent);
            task.OnResult += Book_OnResult; ;
            // Unlike Book, this timeout only logs, so the task stays in _bookings until
            // HandleBookResult or the age pruning in GetAMSTasks removes it.
            task.OnTimeout += (object sender, int id) => {
                log.Information($"AMS: Book {id} are stopped");
            };

            bool force = false;
            // Agents with the Server role start a forced booking; an agent booking always asks for
            // exactly one machine.
            if (agent.Model.Roles.Contains(AgentRole.Server))
                force = true;

            AMSproto.Tasks.BookResult result = task.Start(1, force);
            _bookings.Add(task);
            return result;
        }

        private void Book_OnResult(Book sender, AMSproto.Tasks.OperationResult<List<RemoteMachine>> result, int playgroundGid)
        {
            log.Information($"AMS: Book task {result.Id} completed".ToUpper());
            log.Information($"AMS: Task {result.Id} status is {result.Status}".ToUpper());
            switch (result.Status)
            {
                case AMSproto.Tasks.TaskStatus.COMPLETED:
                    OnMachineBooked?.Invoke(result.FinalResult, playgroundGid, sender.Agent);
                    // If FinalResult is null, the ?. skips the per-machine action altogether.
                    result.FinalResult?.ForEach(rm => OnMachineBookedAction?.Invoke(rm, playgroundGid));
                    break;
                // Statuses other than COMPLETED and CLOSED are only recorded by the two log lines
                // above.
                case AMSproto.Tasks.TaskStatus.CLOSED:
                    log.Information($"AMS: Task {result.Id} are closed");
                    break;
            }
        }

        public void Unbook(int rmId)
        {
            // Failures while creating or starting the unbook are logged and swallowed, so one bad
            // id does not stop the loop in Unbook(IEnumerable<int>).
            try
            {
                Unbook unbook = new Unbook(rmId);
                _unbookings.Add(unbook);
                unbook.Start();
            }
            catch (Exception e)
            {
                log.Error(e, $"Error removing machine {rmId}");
            }
        }

        /// <summary>
        /// Public so it can be subscribed as an unbook completion handler; if no entry has this
        /// RmId, the Remove call changes nothing.
        /// </summary>
        public void Task_OnUnbook(object sender, int rmId)
        {
            OnMachineUnbooked?.Invoke(rmId);
            Unbook ub = _unbookings.FirstOrDefault(unb => unb.RmId == rmId);
            _unbookings.Remove(ub);
        }

        public void Unbook(IEnumerable<int> rmIds)
        {
            foreach (int rmId in rmIds)
            {
                Unbook(rmId);
            }
        }

        /// <summary>
        /// Swaps the normal handler for one that unbooks every returned machine on COMPLETED, so a
        /// cancelled booking is released rather than reported; the task itself stays in _bookings.
        /// </summary>
        private void Rollback(Book task)
        {
            task.OnResult -= Book_OnResult;
            task.OnResult += delegate (Book sender, AMSproto.Tasks.OperationResult<List<RemoteMachine>> e, int p)
            {
                if (e.Status == AMSproto.Tasks.TaskStatus.COMPLETED)
                {
                    foreach (RemoteMachine rm in e.FinalResult)
                    {
                        Unbook(rm.Id);
                    }
                }
            };
        }

        private void Rollback(AMSproto.Tasks.BookTask bt)
        {
            // Only the first booking with the matching task id is rolled back.
            foreach (Book task in _bookings)
            {
                if (task.BookTaskId != bt.Id)
                    continue;

                Rollback(task);
                break;
            }
        }

        public void Cancel(int playgroundId, int count = 1)
        {
            // Walks newest first. With three bookings for the playground and count 2, the two
            // newest are rolled back. With count 0 or below, --count never reaches 0 and every
            // matching booking is rolled back.
            foreach (Book task in _bookings.Reverse<Book>())
            {
                if (task.PlaygroundId != playgroundId)
                    continue;

                Rollback(task);
                if (--count == 0)
                {
                    break;
                }
            }
        }

        public void CancelAll()
        {
            foreach (Book task in _bookings)
            {
                Rollback(task);
            }
        }

        public void Dispose()
        {
            log.Information("AMS: Booker dispose");
            foreach (Book task in _bookings)
            {
                Rollback(task);
            }

            // Blocks the caller, polling every 200 ms, until no unbooking is younger than
            // _tasktimeout minutes; entries removed by Task_OnUnbook end the wait sooner.
            while (_unbookings.Any(task => DateTime.Now.Subtract(task.CreationTime) < TimeSpan.FromMinutes(_tasktimeout)))
            {
                System.Threading.Thread.Sleep(200);
            }
        }

        public int Count(int playgroundId)
        {
            // The count includes rolled-back bookings and expired ones not yet pruned by
            // GetAMSTasks.
            return _bookings.Where(task => task.PlaygroundId == playgroundId).ToList().Count;
        }

        public void HandleBookResult(AMSproto.Tasks.OperationResult<List<RemoteMachine>> result)
        {
            List<Book> toRemove = new List<Book>();
            // Matches are collected first and removed afterwards, because removing from _bookings
            // while the Where query enumerates it would throw.
            foreach (Book task in _bookings.Where(t => t.BookTaskId == result.Id))
            {
                task.HandleTaskResult(result);
                toRemove.Add(task);
            }

            foreach (Book task in toRemove)
            {
                _bookings.Remove(task);
            }
        }

        /// <summary>
        /// Reading the task list also prunes expired bookings and unbookings. playgroundGid is used
        /// only as the PlaygroundId of unbook entries, which carry none of their own.
        /// </summary>
        public List<AMSTask> GetAMSTasks(int playgroundGid=0)
        {
            List<AMSTask> tasks = new List<AMSTask>();
            List<Book> toRemoveBooks = new List<Book>();
            foreach (Book task in _bookings)
            {
                // Example: with _tasktimeout 2, a task created 2 minutes 1 second ago is pruned,
                // while one created 1 minute 59 seconds ago is listed.
                if (DateTime.Now.Subtract(task.CreationTime) > TimeSpan.FromMinutes(_tasktimeout))
                {
                    toRemoveBooks.Add(task); continue;
                }

                tasks.Add(new AMSTask
                {
                    TaskId = task.BookTaskId,
                    Description = task.Description,
                    Status = task.Status,
                    PlaygroundId = task.PlaygroundId,
                    Agent = task.Agent,
                    OperationType = OperationType.BOOK_MACHINES,
                    CreationTime = task.CreationTime
                });
            }
            List<Unbook> toRemoveUnbooks = new List<Unbook>();
            foreach (Unbook task in _unbookings)
            {
                if (DateTime.Now.Subtract(task.CreationTime) > TimeSpan.FromMinutes(_tasktimeout))
                {
                    toRemoveUnbooks.Add(task); continue;
                }

                tasks.Add(new AMSTask
                {
                    TaskId = task.UnbookTaskId,
                    Description = task.Description,
                    Status = task.Status,
                    PlaygroundId = playgroundGid,
                    OperationType = OperationType.UNBOOK_MACHINE,
                    RMId = task.RmId,
                    CreationTime=task.CreationTime
                });
            }

            // Removal waits until both loops finish, so neither list changes while it is being
            // enumerated.
            foreach (var task in toRemoveBooks)
            {
                _bookings.Remove(task);
            }
            foreach (var task in toRemoveUnbooks)
            {
                _unbookings.Remove(task);
            }

            return tasks;
        }
    }
}
