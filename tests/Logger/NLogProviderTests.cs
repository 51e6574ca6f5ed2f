/*
 * Checks that the NLog provider, set up for the Agent component, writes an exception logged
 * through the Error extension to that component's error log file only. The test sets the entry
 * assembly to the test assembly and XDG_DATA_HOME to a temp folder. The log folder is then built
 * from that root, the assembly name and the component. Finally the test clears NLog's
 * configuration, restores both settings and deletes the folder.
 */
using System.Reflection;
using Core.Logger;
using Logger.NLog;
using Xunit;

[assembly: AssemblyTrademark("Talmetia")]

namespace ControlService.Tests.Logger
{
    /// <summary>
    /// Keeps these tests from running in parallel with other tests, since they change process-wide
    /// state: the entry assembly, an environment variable and NLog's global configuration.
    /// </summary>
    [CollectionDefinition(nameof(NLogProviderTests), DisableParallelization = true)]
    public class NLogProviderCollection { }

    /// <summary>The NLog logger library (011): the provider's log files and the Error extension AgentClient logs through.</summary>
    [Collection(nameof(NLogProviderTests))]
    public class NLogProviderTests
    {
        [Fact]
        public void AnErrorGoesToTheErrorLogFileOfTheComponent()
        {
            var root = Directory.CreateTempSubdirectory().FullName;
            var entry = Assembly.GetEntryAssembly();
            var dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            try
            {
                Assembly.SetEntryAssembly(typeof(NLogProviderTests).Assembly);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", root);
                new NLogProvider().Init(new NLogConfiguration { Component = "Agent" });

                new InvalidOperationException("agent unreachable").Error("error in GET:echo/ping");
                // Flushes so the file targets have written the entry before the files are read.
                NLog.LogManager.Flush();

                var folder = Path.Combine(root, "Talmetia", typeof(NLogProviderTests).Assembly.GetName().Name, "Agent");
                var files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
                var error = Assert.Single(files, f => f.EndsWith("_Error.log"));
                // The error file sits in a subfolder of Logs, two levels below the component
                // folder.
                Assert.Equal(Path.Combine(folder, "Logs"), Path.GetDirectoryName(Path.GetDirectoryName(error)));
                var text = File.ReadAllText(error);
                Assert.Contains("error in GET:echo/ping", text);
                Assert.Contains("agent unreachable", text);
                Assert.Contains(nameof(AnErrorGoesToTheErrorLogFileOfTheComponent), text);
                Assert.DoesNotContain(files.Where(f => f != error), f => File.ReadAllText(f).Contains("agent unreachable"));
            }
            finally
            {
                NLog.LogManager.Configuration = null;
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
                Assembly.SetEntryAssembly(entry);
                Directory.Delete(root, true);
            }
        }
    }
}
