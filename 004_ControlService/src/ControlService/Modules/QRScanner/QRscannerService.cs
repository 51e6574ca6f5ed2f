/*
 * Manages the QR scanner hosts and their bindings to playgrounds, keeping one `QRSSClient` per
 * settings row in the `QRSSList` table. Database changes and client pings all end in
 * `UpdateQRssInfo`, which raises `QRssChanged` with a snapshot of the clients and the full bind
 * list. Start, stop and settings commands look up a scanner's settings by Guid and forward them to
 * the `Rpi` API. `Dispatch` maps a scanner Guid to the playground Gid it is bound to.
 * `GetUrltoLCS` builds the address a scanner should use to reach this service.
 */
using ControlService.DataBaseContext;
using ControlService.Modules.WebSocket;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Configuration;
using QRSS.API;
using QRSS.API.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;

namespace ControlService.Modules.QRScanner
{
    public class QRScannerService
    {
        /// <summary>
        /// Raised with a `WebSocketMessage` of type `QRss` as its event args; it fires on database
        /// changes and again after every client ping.
        /// </summary>
        public event EventHandler QRssChanged;
        private readonly IConfiguration _configuration;
        private readonly ILogger log = Log.ForContext(typeof(QRScannerService)).ForContext("Location", Startup.CurrentLocationGid);
        /// <summary>
        /// Each client's `Settings` object is also the entity written back by `UpdateQRSSList`.
        /// </summary>
        public List<QRSSClient> QRSSClients { get; private set; } = new List<QRSSClient>();
        private Rpi rpiAPI = new Rpi();


        public QRScannerService(IConfiguration configuration)
        {
            log.Information(@"Started!");
            _configuration = configuration;
            InitClients();
        }

        /// <summary>
        /// Matches database rows to existing clients by Guid. Known clients get the fresh settings
        /// object, and new rows get a client, an `Updated` handler and a broadcast. Clients whose
        /// rows no longer exist are left in the list.
        /// </summary>
        public void InitClients()
        {
            using (var dataContext = Startup.dataContext)
                foreach (var qrsettings in dataContext.QRSSList)
                {
                    var existedQRSS = QRSSClients.FirstOrDefault(q => q.Settings.Guid == qrsettings.Guid);
                    if (existedQRSS != null)
                    {
                        //update settings;
                        existedQRSS.Settings = qrsettings;
                        continue;
                    }
                    var client = new QRSSClient(qrsettings);

                    client.Updated += new EventHandler(ClientsUpdated);
                    QRSSClients.Add(client);
                    UpdateQRssInfo();
                }
        }

        public void AddQRSS()
        {
            using (var dataContext = Startup.dataContext)
            {
                // A default `QRSSSettings` is stored as the new row. Its client starts pinging
                // right away with whatever address and port the defaults hold.
                var settings = new QRSSSettings();
                dataContext.QRSSList.Add(settings);
                var client = new QRSSClient(settings);
                client.Updated += new EventHandler(ClientsUpdated);
                QRSSClients.Add(client);
                dataContext.SaveChanges();
                UpdateQRssInfo();
            }
        }

        public void RemoveQRSS(string guid)
        {
            // A string that does not parse as a Guid is ignored silently.
            if (!Guid.TryParse(guid, out Guid QRSSGuid))
            {
                return;
            }

            using (var dataContext = Startup.dataContext)
            {
                var service = dataContext.QRSSList.FirstOrDefault(c => c.Guid == QRSSGuid);
                if (service == null)
                {
                    return;
                }
                dataContext.QRSSList.Remove(service);
                // The matching client is removed from the in-memory list by Guid, so it is no
                // longer broadcast. If none matches, `List.Remove(null)` simply returns false.
                QRSSClients.Remove(QRSSClients.FirstOrDefault(qr => qr.Settings.Guid == service.Guid));
                dataContext.SaveChanges();
                UpdateQRssInfo();
            }
        }

        /// <summary>
        /// Writes every client's `Settings` back as an update, then reloads through `InitClients`,
        /// which hands each matching client its reloaded settings object.
        /// </summary>
        public void UpdateQRSSList(List<QRSSClient> settings)
        {
            using (var dataContext = Startup.dataContext)
            {
                foreach (var settingItem in settings)
                {
                    dataContext.QRSSList.Update(settingItem.Settings);
                }
                dataContext.SaveChanges();
                InitClients();
            }
        }
        /// <summary>
        /// Each command resolves settings by Guid; an unknown Guid gives null settings to the `Rpi`
        /// call.
        /// </summary>
        public async Task StartQRService(Guid guid) => await rpiAPI.StartService(GetSettings(guid));
        public async Task StartSession(Guid guid) => await rpiAPI.StartSession(GetSettings(guid));
        public async Task StopQRService(Guid guid) => await rpiAPI.StopService(GetSettings(guid));
        public async Task StopSession(Guid guid) => await rpiAPI.StopSession(GetSettings(guid));
        public async Task SetSettings(ConfigForRPI settings, Guid guid) => await rpiAPI.SetSettings(settings, GetSettings(guid));
        public async Task RestartQRService(Guid guid) => await rpiAPI.RestartQRService(GetSettings(guid));
        private QRSSSettings GetSettings(Guid guid)
        {
            using (var dataContext = Startup.dataContext)
            {
                // `ToList` loads every row, then `Find` searches in memory and returns null when
                // nothing matches.
                return dataContext.QRSSList.ToList().Find(s => s.Guid == guid);
            }

        }

        public IEnumerable<ControlService.Models.QRSS.QRSStoPlaygroundBind> List()
        {
            using (var dataContext = Startup.dataContext)
                return dataContext.QRSStoPlaygroundBindList.ToList();
        }

        public void Add(Guid qrssGuid, int PlaygroundGid)
        {
            using (var dataContext = Startup.dataContext)
            {
                
                // A scanner and playground pair is stored at most once; repeats skip the insert
                // but still save and broadcast.
                if (!dataContext.QRSStoPlaygroundBindList.Any(bind => bind.QRSSGuid == qrssGuid && bind.PlaygroundGid == PlaygroundGid))
                {
                    dataContext.QRSStoPlaygroundBindList.Add(new ControlService.Models.QRSS.QRSStoPlaygroundBind()
                    {
                        QRSSGuid = qrssGuid,
                        PlaygroundGid = PlaygroundGid
                    });
                }
                dataContext.SaveChanges();
                        UpdateQRssInfo();
            }
        }

        /// <summary>
        /// Each inner `Add` opens its own context, saves and broadcasts. The outer method then
        /// saves and broadcasts once more, so three Guids raise `QRssChanged` four times when
        /// someone is subscribed.
        /// </summary>
        public void Add(List<Guid> qrssGuids, int PlaygroundGid)
        {
            using (var dataContext = Startup.dataContext)
            {
                foreach (var guid in qrssGuids) 
                {
                    Add(guid, PlaygroundGid);
                }
                dataContext.SaveChanges();
                UpdateQRssInfo();
            }
        }

        /// <summary>
        /// remove existed synz and remove from settings
        /// </summary>
        /// <param name="qrssGuid"></param>
        public void Remove(Guid qrssGuid, int playgroundGid)
        {
            RemoveLinkFromSettings(qrssGuid, playgroundGid);
        }

        /// <summary>
        /// Returns the bound playground Gid as text, or null when the scanner has no binding. With
        /// several bindings, the first row in database order wins.
        /// </summary>
        public string Dispatch(Guid qrssGuid)
        {
            using (var dataContext = Startup.dataContext)
            {
                var bind = dataContext.QRSStoPlaygroundBindList.FirstOrDefault(bind => bind.QRSSGuid == qrssGuid);
                if (bind == null) return null;

                return bind.PlaygroundGid.ToString();
            }
        }

        private void RemoveLinkFromSettings(Guid qrssGuid, int playgroundGid)
        {
            using (var dataContext = Startup.dataContext)
            {
                var lst = dataContext.QRSStoPlaygroundBindList.Where(q => q.QRSSGuid == qrssGuid && q.PlaygroundGid == playgroundGid).ToList();
            
                dataContext.QRSStoPlaygroundBindList.RemoveRange(lst);
                dataContext.SaveChanges();
                UpdateQRssInfo();
            }
        }

        /// <summary>
        /// The URL is the first IPv4 address of this machine, and the port is `ServicePort` from
        /// the first settings row.
        /// </summary>
        internal ConfigForRPI GetUrltoLCS()
        {
            using (var dataContext = Startup.dataContext)
            {
                var data = dataContext.SettingsItems.FirstOrDefault();
                string port = data.ServicePort.ToString();
                string url = GetServiceIp().ToString();
                return new ConfigForRPI()
                {
                    Port = port,
                    Url = url
                };
            }
        }

        /// <summary>
        /// Resolves the local host name through DNS and returns the first IPv4 address in the order
        /// DNS lists them, or null when there is none.
        /// </summary>
        private IPAddress GetServiceIp()
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());

            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs on a client's timer thread after each ping, so every client triggers a full
        /// broadcast every ten seconds.
        /// </summary>
        private void ClientsUpdated(object sender, EventArgs e)
        {
            UpdateQRssInfo();
        }

        private void UpdateQRssInfo()
        {
            using (var dataContext = Startup.dataContext)
            {
                // The snapshot carries the live `QRSSClients` list itself, including each `Online`
                // flag, plus a fresh copy of all bindings.
                var tuple = new
                {
                    QRSSClients = QRSSClients,
                    QRSStoPlaygroundBindList = dataContext.QRSStoPlaygroundBindList.ToList()
                };
                // The event is raised only when at least one handler is attached.
                if (QRssChanged != null)
                    QRssChanged(this, new WebSocketMessage<dynamic>()
                    {
                        Body = tuple,
                        Type = MessageType.QRss
                    });
            }
        }
    }
}
