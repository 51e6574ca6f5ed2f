/*
 * Runs the running service's BackUpService on its real backup folder. Startup leaves one .db
 * backup, so no backup is due yet. Aging that file makes a backup due, and CreateDBBackup writes a
 * new SQLite file. DeleteOldFiles then removes a copy aged past the limit and keeps the new file.
 */
using System.Text;
using ControlService.Modules.BackUpService;
using ControlService.Tests.Service;
using Xunit;

namespace ControlService.Tests.Backups;

[Collection(nameof(RunningService))]
public class BackupTests
{
    [Fact]
    public void The_start_backs_the_database_up_a_backup_is_made_when_due_and_old_ones_are_deleted()
    {
        var backUp = ServiceHost.Get<BackUpService>();
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Talmetia", "Location Control System", "ControlService", "Config", "Backup");
        var made = Assert.Single(Directory.GetFiles(folder, "*.db"));
        Assert.False(backUp.IsBackupNecessary());

        // DaysToCreateBackup (2) have passed since the last backup; another is older than DaysBeforeDeleteBackup (30)
        var old = Path.Combine(folder, "2020_01_01_00_00_ControlService.db");
        File.Copy(made, old);
        Age(made, 3);
        Age(old, 40);
        Assert.True(backUp.IsBackupNecessary());

        backUp.CreateDBBackup();
        // The new backup is told apart as the single file written within the last day, because the
        // two older ones were aged 3 and 40 days.
        var fresh = Assert.Single(Directory.GetFiles(folder, "*.db"), f => File.GetLastWriteTime(f) > DateTime.Now.AddDays(-1));
        // A SQLite database begins with the ASCII header "SQLite format 3".
        Assert.StartsWith("SQLite format 3", Encoding.ASCII.GetString(File.ReadAllBytes(fresh), 0, 15));

        backUp.DeleteOldFiles();
        Assert.False(File.Exists(old));
        Assert.True(File.Exists(fresh));
    }

    private static void Age(string file, int days)
    {
        // Both the creation time and the write time are set back, so the age holds whichever of
        // the two the service reads.
        File.SetCreationTime(file, DateTime.Now.AddDays(-days));
        File.SetLastWriteTime(file, DateTime.Now.AddDays(-days));
    }
}
