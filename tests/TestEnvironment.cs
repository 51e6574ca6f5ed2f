using System.Runtime.CompilerServices;

namespace ControlService.Tests;

internal static class TestEnvironment
{
    /// <summary>
    /// The service keeps its database and folders under LocalApplicationData, which .NET takes from XDG_DATA_HOME:
    /// point it at a fresh temp folder before anything reads Startup, so no test writes to the real home.
    /// </summary>
    [ModuleInitializer]
    internal static void Init()
    {
        // The Guid gives each test run its own folder.
        var dataHome = Path.Combine(Path.GetTempPath(), "lcs-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dataHome);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
        AppDomain.CurrentDomain.ProcessExit += (_, _) =>
        {
            // Deletion is best-effort, so a locked or protected folder stays behind instead of
            // failing process exit.
            try { Directory.Delete(dataHome, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        };
    }
}
