/*
 * Runs an Entity Framework Core migrations bundle for one database context named by string,
 * returning its result as the exit code.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore.Migrations.Design;

#nullable disable

internal class Program
{
    /// <summary>
    /// Both assembly arguments load the same assembly by name.
    /// </summary>
    private static int Main(string[] args)
        => MigrationsBundle.Execute(
            "ControlService.DataBaseContext.DataContext",
            Assembly.Load(new AssemblyName("ControlService")),
            Assembly.Load(new AssemblyName("ControlService")),
            args);
}
