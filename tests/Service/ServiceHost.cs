using System.Diagnostics;
using System.Runtime.CompilerServices;
using ControlService.Modules.Location;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace ControlService.Tests.Service;

/// <summary>
/// The services of the running service (<see cref="RunningService"/>), taken from its host when Program.Main builds it:
/// the hosting library announces every host it builds on its DiagnosticListener.
/// </summary>
public static class ServiceHost
{
    private static IServiceProvider services;

    public static T Get<T>()
    {
        // Reading Http starts the service first, so services is set by the time it is read.
        _ = RunningService.Http;
        return services.GetRequiredService<T>();
    }

    /// <summary>
    /// Runs when the test assembly loads, before any Main builds its host, so the HostBuilt event
    /// is never missed.
    /// </summary>
    [ModuleInitializer]
    internal static void Listen() => DiagnosticListener.AllListeners.Subscribe(new Observer());

    private class Observer : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "Microsoft.Extensions.Hosting")
                listener.Subscribe(this);
        }

        public void OnNext(KeyValuePair<string, object> value)
        {
            if (value.Key == "HostBuilt" && value.Value is IHost host && host.Services.GetService<LocationService>() != null)
                services = host.Services;
        }

        public void OnCompleted() { }

        public void OnError(Exception error) { }
    }
}
