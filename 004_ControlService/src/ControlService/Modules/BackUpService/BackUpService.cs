/*
 * Copies the configuration database file, the first .db file in the per-user Config folder, into a
 * Backup subfolder under a time-stamped name. It can restore the newest copy back over the
 * database, decide whether a new backup is due and delete old copies. The connection of Startup's
 * context is closed before copying, so the file is copied without an open connection. Backup and
 * restore return their outcome as a JSON-serialized message string for the GUI. The intervals come
 * from DaysToCreateBackup and DaysBeforeDeleteBackup in the first settings row.
 */
using ControlService.DataBaseContext;
using Microsoft.EntityFrameworkCore;
using Serilog;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ILogger = Serilog.ILogger;

namespace ControlService.Modules.BackUpService
{
    public class BackUpService
    {
        private readonly ILogger log = Log.ForContext(typeof(BackUpService))
            .ForContext("Location", Startup.CurrentLocationGid);
        /// <summary>
        /// Every path starts from the user's local application data folder, followed by the
        /// trademark, product and component names, then Config.
        /// </summary>
        private static readonly string rootFolder = Environment
                .GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        private static readonly string trademark = "Talmetia";
        private static readonly string productName = "Location Control System";
        private static readonly string componentName = "ControlService";
        private static readonly string _backupFolder = "Backup";

        public BackUpService()
        {

        }

        #region Paths
        private static string BuildConfigRoot()
        {
            return Path.Combine(rootFolder, trademark, productName, componentName, "Config");
        }

        private string GetPathToDB()
        {
            log.Information("Getting path to database");
            // Returns null when the Config folder holds no .db file.
            var pathToDatabase = Directory.GetFiles(BuildConfigRoot(),"*.db").FirstOrDefault();
            log.Information("Path to database is " + pathToDatabase);
            return pathToDatabase;
        }

        private string GetPathToLastDBBackup()
        {
            log.Information("Getting path to last database backup");
            var pathToBackup = Path.Combine(BuildConfigRoot(), _backupFolder);
            // Null when the Backup folder is missing or holds no .db file, which IsBackupNecessary
            // reads as a backup being due.
            var pathToLastDBBackup = Directory.Exists(pathToBackup) ? Directory.GetFiles(pathToBackup, "*.db").LastOrDefault() : null;
            log.Information("Path to database backup is " + pathToLastDBBackup);
            return pathToLastDBBackup;
        }

        #endregion

        /// <summary>
        /// Creates backup for configuration database.
        /// </summary>
        /// <returns> string with message for gui</returns>
        public string CreateDBBackup()
        {
            log.Information("Creating database backup");
            using var dataContext = Startup.dataContext;
            if (dataContext != null)
            {
                try { dataContext.Database.CloseConnection(); }
                catch (Exception ex) { log.Error(ex.Message); }
            }
            
            var backupFolder = Path.Combine(BuildConfigRoot(), _backupFolder);
            if (!Directory.Exists(backupFolder))
            {
                // Created on first use, so File.Copy has a target folder.
                Directory.CreateDirectory(backupFolder);
            }
            var configDatabaseFile = GetPathToDB();
            // The copy name is the database file name prefixed with the current time as
            // year_month_day_hour_minute and an underscore. Copies made within the same minute
            // share a name, and the later one overwrites the earlier.
            var configDatabaseCopy = Path.Combine(backupFolder, DateTime.Now.ToString("yyyy_MM_dd_HH_mm") + "_" + Path.GetFileName(configDatabaseFile));
            try
            {
                File.Copy(configDatabaseFile, configDatabaseCopy, true);
                // Reopens the connection closed above once the copy has been written.
                dataContext.Database.OpenConnection();
                var message = "Backup " + configDatabaseCopy + " created succesfull";
                log.Information(message);
                return Newtonsoft.Json.JsonConvert.SerializeObject(message);
            }
            catch (Exception ex)
            {
                var message = "Error on creating database backup";
                log.Information(message);
                log.Error(ex.Message);
                return Newtonsoft.Json.JsonConvert.SerializeObject(message);
            }
        }

        /// <summary>
        /// Restores configuration database from last created backup
        /// </summary>
        /// <returns></returns>
        public string RestoreDBBackup()
        {
            log.Information("Restoring database backup" );
            using var dataContext = Startup.dataContext;
            if (dataContext != null)
            {
                try { dataContext.Database.CloseConnection(); }
                catch (Exception ex) { log.Error(ex.Message); }
            }
            try
            {
                // Ordering by name picks the newest copy, because the fixed-width, year-first
                // stamp sorts alphabetically in time order. A missing folder or an empty one ends
                // in the catch, which returns the error message.
                var lastBackupPath = Directory.GetFiles(Path.Combine(BuildConfigRoot(), _backupFolder), "*.db").OrderBy(f => f).LastOrDefault();
                var lastBackupName = RemoveDateStamp(lastBackupPath);
                var newPathToDataBase = Path.Combine(BuildConfigRoot(), Path.GetFileName(lastBackupName));
                File.Copy(lastBackupPath, newPathToDataBase, true);
                var message = "Backup " + lastBackupPath + " restored succesfull";
                log.Information(message);
                return Newtonsoft.Json.JsonConvert.SerializeObject(message);
            }
            catch (Exception ex)
            {
                var message = "Error on restoring database backup";
                log.Information(message);
                log.Error(ex.Message);
                return Newtonsoft.Json.JsonConvert.SerializeObject(message);
            }

        }

        private string RemoveDateStamp(string fileName)
        {
            // Strips a four-digit group and four two-digit groups, each followed by an underscore,
            // so the restore target gets the database's own file name back.
            var regex = new Regex("\\d{4}_\\d{2}_\\d{2}_\\d{2}_\\d{2}_");
            return regex.Replace(fileName, "");
        }

        /// <summary>
        /// Checks last backup creating date. 
        /// If days since last created backup are greater then DaysToCreateBackup returns true.
        /// Else returns false.
        /// </summary>
        /// <returns></returns>
        public bool IsBackupNecessary()
        {
            using var dataContext = Startup.dataContext;
            var daysToBackup = dataContext.SettingsItems.FirstOrDefault().DaysToCreateBackup;
            log.Information($"Checking: is backup necessary. Days between creating backups - {daysToBackup}");
            var pathToBackup = GetPathToLastDBBackup();
            if (pathToBackup == null)
            {
                return true;
            }
            else
            {
                var fileInfo = new FileInfo(pathToBackup);
                var today = DateTime.Now;
                // TimeSpan.Days drops the fraction. With DaysToCreateBackup 7, a backup 7.9 days
                // old gives 7 and is not due, while one 8 days old gives 8 > 7 and is due.
                if (today.Subtract(fileInfo.LastWriteTime).Days > daysToBackup)
                {
                    log.Information("Backup is necessary");
                    return true;
                }
                else
                {
                    log.Information("Backup is not necessary");
                    return false;
                }
            }
        }

        public void DeleteOldFiles()
        {
            // Directory.GetFiles throws if the Backup folder does not exist, so this expects
            // CreateDBBackup to have run at least once.
            var filesInDirectory = Directory.GetFiles(Path.Combine(BuildConfigRoot(), _backupFolder), "*.db");
            using var dataContext = Startup.dataContext;
            var daysToDeleteBackup = dataContext.SettingsItems.FirstOrDefault().DaysBeforeDeleteBackup;
            foreach (var file in filesInDirectory)
            {
                var fileCreationTime = File.GetCreationTime(file);
                var today = DateTime.Now;
                // Age is the creation time truncated to whole days. With DaysBeforeDeleteBackup
                // 30, a file 30.5 days old gives 30 and stays, while one 31 days old is deleted.
                var difference = (int)(today - fileCreationTime).TotalDays;
                if (difference > daysToDeleteBackup) { File.Delete(file); }
            }
        }
    }
}
