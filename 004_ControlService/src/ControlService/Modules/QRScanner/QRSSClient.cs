/*
 * Tracks whether one QR scanner host is reachable. The constructor starts a repeating timer, and
 * each tick tries a TCP connection to the address and port in `Settings`. The tick stores the
 * outcome in `Online` and raises `Updated`. Because `System.Timers.Timer` raises `Elapsed` on
 * thread-pool threads, subscribers to `Updated` run there rather than on the caller's thread.
 */
using System;
using System.Net.Sockets;

namespace ControlService.Modules.QRScanner
{
    public class QRSSClient
    {
        public bool Online;
        public QRSS.API.QRSSSettings Settings;

        private System.Timers.Timer _pingTimer;
        /// <summary>
        /// The timer interval is in milliseconds, so 10000 means one ping every ten seconds.
        /// </summary>
        private const int _timeBtwPing = 10000;

        public event EventHandler Updated;

        public QRSSClient(QRSS.API.QRSSSettings settings)
        {
            Settings = settings;
            SetPingTimer();
        }
        private void SetPingTimer()
        {
            _pingTimer = new System.Timers.Timer(_timeBtwPing);
            _pingTimer.Elapsed += OnTimedPingEvent;
            // `AutoReset` keeps the timer firing on every interval instead of once.
            _pingTimer.AutoReset = true;
            _pingTimer.Enabled = true;
        }


        private void OnTimedPingEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            // `Settings` is read on every tick, so replacing it on a live client changes the ping
            // target from the next tick on; `Port` is stored as text and parsed each time.
            Online = PingProc(Settings.IPAddress, int.Parse(Settings.Port));
            Updated?.Invoke(this, new EventArgs());
        }

        public bool PingProc(string ip, int port)
        {
            try
            {
                // The `TcpClient(host, port)` constructor connects synchronously and throws when
                // the host cannot be resolved or the connection is refused, so failures land in
                // the catch as false.
                using (TcpClient client = new TcpClient(ip, port))
                {
                    return client.Connected;
                }
            }
            catch
            {
                return false;
            }
        }

    }
}
