/*
 * Checks that the EF Core migration chain brings SQLite databases to the current model in four
 * ways: a fresh database through Migrate, a temp file through the migration bundle run as a
 * separate dotnet process, an upgrade from an older migration with a hand-made settings row, and a
 * rollback and reapply of one migration. The last three point the shared Startup.dataContext at a
 * temp file with a new GUID name. Their finally blocks clear the SQLite connection pools before
 * deleting that file, so no pooled connection still holds it open. Columns reads the real schema
 * back; BundlePath locates the bundle.
 */
using System.Diagnostics;
using ControlService.DataBaseContext;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Xunit;

namespace ControlService.Tests.Database;

/// <summary>
/// Sharing the RunningService collection makes xUnit run these tests one at a time with that
/// collection's tests, not in parallel.
/// </summary>
[Collection(nameof(ControlService.Tests.Service.RunningService))]
public class MigrationTests
{
    [Fact]
    public void ChainMigratesAFreshDatabaseToTheModel()
    {
        using var db = Startup.dataContext;
        db.Database.Migrate();

        // No pending model changes means the migration snapshot matches the model; the loop below
        // then checks the file on disk against that model.
        Assert.False(db.Database.HasPendingModelChanges());
        Assert.Empty(db.Database.GetPendingMigrations());
        var columns = Columns(db.Database.GetConnectionString());
        foreach (var table in db.Model.GetRelationalModel().Tables)
        {
            Assert.True(columns.ContainsKey(table.Name), $"table {table.Name} is missing");
            // Except yields model columns the table lacks, so extra database columns pass.
            Assert.Empty(table.Columns.Select(c => c.Name).Except(columns[table.Name]));
        }
        // The migrations must leave exactly four DefaultTrackersPresets rows.
        Assert.Equal(4, db.DefaultTrackersPresets.Count());
    }

    [Fact]
    public async Task BundleMigratesATempFile()
    {
        var file = Path.Combine(Path.GetTempPath(), $"lcs-bundle-{Guid.NewGuid():N}.db");
        try
        {
            var run = Process.Start(new ProcessStartInfo("dotnet")
            {
                ArgumentList = { BundlePath(), "--connection", $"Data Source={file}" },
                RedirectStandardOutput = true,
                RedirectStandardError = true
            })!;
            // Both streams are read before waiting, so the bundle cannot stall on a full output
            // pipe.
            var output = run.StandardOutput.ReadToEndAsync();
            var errors = run.StandardError.ReadToEndAsync();
            // If the bundle runs past three minutes, WaitForExitAsync throws on the cancelled
            // token and the test fails.
            using (var timeout = new CancellationTokenSource(TimeSpan.FromMinutes(3)))
                await run.WaitForExitAsync(timeout.Token);
            // On failure the message shows everything the bundle printed.
            Assert.True(run.ExitCode == 0, await output + await errors);

            using var db = Startup.dataContext;
            db.Database.SetConnectionString($"Data Source={file}");
            Assert.Equal(db.Database.GetMigrations(), db.Database.GetAppliedMigrations());
        }
        finally
        {
            SqliteConnection.ClearAllPools();
            File.Delete(file);
        }
    }

    [Fact]
    public void An_upgraded_database_keeps_its_AMS_settings_and_its_build_server()
    {
        var file = Path.Combine(Path.GetTempPath(), $"lcs-upgrade-{Guid.NewGuid():N}.db");
        try
        {
            using var db = Startup.dataContext;
            db.Database.SetConnectionString($"Data Source={file}");
            var migrator = db.GetService<IMigrator>();
            // The database stops at this older migration so a row can be written in that version's
            // schema.
            migrator.Migrate("20231229091524_testfix");
            using (var connection = new SqliteConnection($"Data Source={file}"))
            {
                connection.Open();
                // A settings row of that version: its AMS settings set, its other numbers and required columns zero.
                var given = new Dictionary<string, object> { ["AmsSettings_Url"] = "ams.example", ["AmsSettings_Port"] = 8443, ["AmsSettings_RabbitPort"] = 5673 };
                var columns = new List<string>();
                using (var command = new SqliteCommand("pragma table_info('SettingsItems')", connection))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        if (given.ContainsKey(reader.GetString(1)) || (reader.GetInt32(5) == 0 && (reader.GetString(2) == "INTEGER" || (reader.GetInt32(3) == 1 && reader.IsDBNull(4)))))
                            columns.Add(reader.GetString(1));
                using var insert = new SqliteCommand($"insert into SettingsItems ({string.Join(", ", columns)}) values ({string.Join(", ", columns.Select(c => "@" + c))})", connection);
                foreach (var column in columns)
                    insert.Parameters.AddWithValue("@" + column, given.GetValueOrDefault(column, 0));
                insert.ExecuteNonQuery();
            }
            // The build server columns are set at this middle migration; the remaining migrations
            // must then keep them.
            migrator.Migrate("20241024122802_anchorpresetID");
            db.Database.ExecuteSqlRaw("update SettingsItems set DownloadsSettings_BuildsServerHost = 'sftp.example', DownloadsSettings_BuildServerLogin = 'builds'");
            migrator.Migrate();

            // Passing requires the later migrations to carry the AMS values into ServiceUrl,
            // ServicePort and RabbitServicePort, and to turn the build server columns into a
            // single BuildServerInfos row marked default.
            var ams = db.SettingsItems.AsNoTracking().Single().AmsSettings;
            Assert.Equal(("ams.example", 8443, 5673), (ams.ServiceUrl, ams.ServicePort, ams.RabbitServicePort));
            var server = db.BuildServerInfos.Single();
            Assert.Equal(("sftp.example", "builds", true), (server.BuildsServerHost, server.BuildServerLogin, server.IsDefault));
        }
        finally
        {
            SqliteConnection.ClearAllPools();
            File.Delete(file);
        }
    }

    [Fact]
    public void Migration_1353_applies_again_after_a_rollback()
    {
        var file = Path.Combine(Path.GetTempPath(), $"lcs-rollback-{Guid.NewGuid():N}.db");
        try
        {
            using var db = Startup.dataContext;
            db.Database.SetConnectionString($"Data Source={file}");
            var migrator = db.GetService<IMigrator>();
            migrator.Migrate("20230522145853_1353");
            // This migration is older, so Migrate runs the Down of 1353; the next call must be
            // able to run its Up again.
            migrator.Migrate("20230505134119_LIN-1361");
            migrator.Migrate("20230522145853_1353");
            Assert.Equal("20230522145853_1353", db.Database.GetAppliedMigrations().Last());
        }
        finally
        {
            SqliteConnection.ClearAllPools();
            File.Delete(file);
        }
    }

    /// <summary>
    /// Maps each table in sqlite_master to the set of its column names.
    /// </summary>
    private static Dictionary<string, HashSet<string>> Columns(string connectionString)
    {
        using var connection = new SqliteConnection(connectionString);
        connection.Open();
        var tables = new List<string>();
        using (var command = new SqliteCommand("select name from sqlite_master where type = 'table'", connection))
        using (var reader = command.ExecuteReader())
            while (reader.Read())
                tables.Add(reader.GetString(0));
        var result = new Dictionary<string, HashSet<string>>();
        foreach (var table in tables)
        {
            using var command = new SqliteCommand($"pragma table_info('{table}')", connection);
            using var reader = command.ExecuteReader();
            result[table] = new HashSet<string>();
            while (reader.Read())
                result[table].Add(reader.GetString(1));
        }
        return result;
    }

    /// <summary>
    /// 008_part's build output, in the configuration the tests were built in.
    /// </summary>
    private static string BundlePath()
    {
        // The tests run from bin/<configuration>/<framework>, so the folder's name is the
        // framework and its parent's name is the configuration.
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        var framework = dir.Name;
        var configuration = dir.Parent!.Name;
        // Walks up until the folder holding LocationControlSystem.sln.
        while (!File.Exists(Path.Combine(dir.FullName, "LocationControlSystem.sln")))
            dir = dir.Parent!;
        return Path.Combine(dir.FullName, "008_part", "bin", configuration, framework, "efbundle.dll");
    }
}
