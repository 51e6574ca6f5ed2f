/*
 * Keeps sessions in the database so they can be restored, and prunes stale saved data. An instance
 * prunes once on construction and then on every timer tick. The static methods save a session with
 * its agent descriptors inside a transaction, restore started sessions while marking overdue ones
 * finished, and change a saved session's state. Each method disposes the context it gets from
 * Startup.dataContext when it returns.
 */
using ControlService.DataBaseContext;
using ControlService.Models;
using ControlService.Models.Settings;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Primitives;
using Serilog;
using Serilog.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

using Session = ControlService.Models.Session;

namespace ControlService.Modules.Sessions
{
	public class BackupSessionService
	{
		private readonly ILogger log = Log.ForContext<BackupSessionService>().ForContext("Location", Startup.CurrentLocationGid);
		/// <summary>
		/// 3600000 ms is one hour; a System.Timers.Timer repeats by default, so pruning recurs
		/// hourly.
		/// </summary>
		private System.Timers.Timer _timer = new System.Timers.Timer(3600000);

		public BackupSessionService()
		{
			_timer.Elapsed += _timer_Elapsed;
			_timer.Start();
			ClearOld();
		}

		private void _timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			ClearOld();
		}

		public void ClearOld()
		{
			log.Information("Clear Old saved sessions");
			using DataContext dataContext = Startup.dataContext;

			int daysToRemove = dataContext.SettingsItems.FirstOrDefault().DaysToRemoveSavedSessions;

			// With a setting of 30, any saved session created before now minus 30 days matches, as
			// does any finished one.
			DateTime daysAgo = DateTime.Now.AddDays(-daysToRemove);

			var itemsToRemove = dataContext.SavedSessions.Where(sv => sv.CreatedAt < daysAgo || sv.SessionState == SessionState.Finished);

			dataContext.SavedSessions.RemoveRange(itemsToRemove);

			log.Information("Clear Old saved sessions DONE");

			log.Information("Clear Old session agents sessions descriptors");
			// This query reads the database, where the rows marked for removal above stay until
			// SaveChanges, so their guids are still listed here.
			List<Guid> sessionGuids = dataContext.SavedSessions.Select(s => s.SessionGuid).ToList();
			List<SessionSaveAgentsModel> descriptorsToRemove = dataContext.SessionAgentsDescriptors.Where(sa => !sessionGuids.Contains(sa.SessionGuid)).ToList();

			dataContext.SessionAgentsDescriptors.RemoveRange(descriptorsToRemove);

			log.Information("Clear Old session agents sessions descriptors DONE");

			dataContext.SaveChanges();

		}

		private const int _oneMinuteInMs = 60000;

		/// <summary>
		/// Для сохранения сессии в базе данных
		/// </summary>
		public async static Task SaveSessionAsync(Session session)
		{
			using var dataContext = Startup.dataContext;

			using IDbContextTransaction? transaction = await dataContext.Database.BeginTransactionAsync();

			try
            {
				List<Guid> mneumTypeList = new List<Guid>();
				List<SessionSaveAgentsModel> sessionSaveAgentsModels = new List<SessionSaveAgentsModel>();

				if (session.ClientProcessDescriptors != null)
				{
					foreach (var item in session.ClientProcessDescriptors)
					{
						sessionSaveAgentsModels.Add(new SessionSaveAgentsModel(item, session.Guid));
					}
					// Update serves both new and existing rows; nothing is written until
					// SaveChangesAsync, and nothing is kept until commit.
					dataContext.SessionAgentsDescriptors.UpdateRange(sessionSaveAgentsModels);
				}

				dataContext.SavedSessions.Update(new SessionSaveModel(session));

				await dataContext.SaveChangesAsync();
				await transaction.CommitAsync();
            }
			catch (Exception)
            {
				// Rolls back, then rethrows so the caller still sees the failure.
				await transaction.RollbackAsync();
				throw;
            }
		}

		public static List<SessionSaveModel> RestoreSessions()
		{
			using DataContext dataContext = Startup.dataContext;
			var items = new List<SessionSaveModel>();

			var sessions = dataContext.SavedSessions
						.Where(s => s.SessionState == SessionState.Started);

			int minutesToRemoveSavedSession = dataContext.SettingsItems.FirstOrDefault().SessionSettings.DefaultDuration;

			foreach (var session in sessions)
			{
				// With DefaultDuration 60 and a session started 90 minutes ago, 90 > 60, so it is
				// marked Finished and not returned.
				TimeSpan? difference = DateTime.Now - session.SessionStarted;
				if (difference.Value.TotalMinutes > minutesToRemoveSavedSession)
				{
					session.SessionState = SessionState.Finished;
					dataContext.SavedSessions.Update(session);
					continue;
				}
				// Copies the descriptors held on the saved model onto the inner Session that
				// callers use.
				session.Session.ClientProcessDescriptors = session.ClientProcessDescriptors;
				items.Add(session);
			}

			// Persists the Finished states set in the loop.
			dataContext.SaveChanges();

			return items;
		}

		/// <summary>
		/// If no saved row has the session's guid, nothing is changed, but SaveChanges still runs.
		/// </summary>
		public static void ChangeSavedSessionState(Session session, SessionState state)
		{
			using DataContext dataContext = Startup.dataContext;

			var savedModel = dataContext.SavedSessions.FirstOrDefault(s => s.SessionGuid == session.Guid);
			var clientProcessDescriptors = session.ClientProcessDescriptors;

			if (savedModel != null)
			{
				// The saved model now holds the caller's own object, so nulling its descriptors
				// changes the caller's session too.
				savedModel.Session = session;
				savedModel.Session.ClientProcessDescriptors = null;
				savedModel.SessionState = state;
				dataContext.SavedSessions.UpdateRange(savedModel);
			}
			try
			{
				dataContext.SaveChanges();
			}
			finally
			{
				// Puts the descriptor list back on the caller's session even when saving throws.
				session.ClientProcessDescriptors = clientProcessDescriptors;
			}
		}
	}
}
