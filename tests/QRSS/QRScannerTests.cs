/*
 * Tests QRScannerService against QR scanner stubs listening on loopback ports. Each test adds a
 * row to the QRSSList table with AddScanner and then makes the service pick it up. One test waits
 * for both of its clients to raise Updated and then compares their Online flags. The other binds a
 * scanner to playground 11 and validates a ticket twice through AccessService. It reads the stub's
 * state to confirm that the scanner got a session. Every test removes its rows and bindings in
 * finally, because the service and its database are shared by the whole collection.
 */
using ControlService.Modules.QRScanner;
using ControlService.Modules.Sessions;
using ControlService.Tests.Locations;
using ControlService.Tests.Service;
using Newtonsoft.Json.Linq;
using QRSS.API;
using Stubs.QRSS;
using Xunit;

namespace ControlService.Tests.QRSS;

/// <summary>The QR scanners of the QRSSList table, as QRScannerService keeps a client for each.</summary>
[Collection(nameof(RunningService))]
public class QRScannerTests
{
    /// <summary>
    /// Opens its own data context, adds a loopback scanner named after its port and saves. It
    /// returns the saved entity so tests can match clients by its Guid after the context is
    /// disposed.
    /// </summary>
    private static QRSSSettings AddScanner(int port)
    {
        using var db = Startup.dataContext;
        var settings = db.QRSSList.Add(new QRSSSettings { Name = "Gate " + port, IPAddress = "127.0.0.1", Port = port.ToString() }).Entity;
        db.SaveChanges();
        return settings;
    }

    [Fact]
    public async Task A_scanner_that_answers_is_online_and_one_that_does_not_is_offline()
    {
        var service = ServiceHost.Get<QRScannerService>();
        var port = RunningService.FreePort();
        await using var scanner = QRSSStub.Start(port);
        var answering = AddScanner(port);
        // The silent scanner gets a free port where nothing is started, so requests to it are
        // expected to fail.
        var silent = AddScanner(RunningService.FreePort());
        try
        {
            // Clients are built after both rows exist, so both scanners get clients from this
            // call.
            service.InitClients();
            var pinged = new HashSet<QRSSClient>();
            var clients = service.QRSSClients.Where(c => c.Settings.Guid == answering.Guid || c.Settings.Guid == silent.Guid).ToList();
            // Updated may be raised on other threads, so the shared set is locked. Because it is a
            // set, repeated updates from one client count once, and the count reaches 2 only when
            // both clients have reported.
            clients.ForEach(c => c.Updated += (_, _) => { lock (pinged) pinged.Add(c); });
            await Operator.WaitFor(() => { lock (pinged) return pinged.Count == 2; });

            Assert.True(clients.Single(c => c.Settings.Guid == answering.Guid).Online);
            Assert.False(clients.Single(c => c.Settings.Guid == silent.Guid).Online);
        }
        finally
        {
            service.RemoveQRSS(answering.Guid.ToString());
            service.RemoveQRSS(silent.Guid.ToString());
        }
    }

    [Fact]
    public async Task A_ticket_valid_for_the_scanners_playground_starts_a_session_on_the_scanner_once()
    {
        await Operator.LogIn();
        var port = RunningService.FreePort();
        await using var scanner = QRSSStub.Start(port);
        var gate = AddScanner(port);
        var service = ServiceHost.Get<QRScannerService>();
        // Binds the scanner to playground 11, the playground the ticket is checked against.
        service.Add(gate.Guid, 11);
        try
        {
            var access = ServiceHost.Get<AccessService>();
            Assert.True(await access.QRValidation("TICKET-0001", gate.Guid));
            // The stub's root page returns its state as JSON; Session is true once the service has
            // started a session on it.
            var state = JObject.Parse(await new HttpClient().GetStringAsync($"http://127.0.0.1:{port}/"));
            Assert.True((bool)state["Session"]);

            // The same ticket is refused the second time, which is the "once" in the test name.
            Assert.False(await access.QRValidation("TICKET-0001", gate.Guid));
        }
        finally
        {
            // Undoes the playground binding before the scanner row is removed, mirroring the order
            // of setup.
            service.Remove(gate.Guid, 11);
            service.RemoveQRSS(gate.Guid.ToString());
        }
    }
}
