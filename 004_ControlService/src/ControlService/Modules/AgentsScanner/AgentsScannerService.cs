/*
 * Finds agent hosts on the local IPv4 networks and lists those that are not yet registered.
 * StartScanAgents runs a background scan that expands each usable interface's subnet into host
 * addresses. It sends an HTTP ping to each address on the default agent port and keeps the
 * responders whose address matches no known agent model. Progress and results live in one shared
 * AgentsScannerInfo. It is pushed to LocationService when a scan starts and ends, and when
 * AddAgent registers an address and removes it from the list.
 */
using ControlService.Models;
using ControlService.Models.AgentsScanner;
using ControlService.Modules.Location;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace ControlService.Modules.AgentsScanner
{
    using Agent = ControlService.Models.Agent;

    public class AgentsScannerService
    {
        private readonly LocationService _locationService;

        private string _port;

        /// <summary>
        /// IsRunning stops a new scan from starting while one is marked running; AvailableAgents
        /// holds the latest scan's unregistered responders.
        /// </summary>
        private AgentsScannerInfo _agentsScannerInfo = new AgentsScannerInfo();

        /// <summary>
        /// Every candidate host address from all scanned interfaces, rebuilt on each scan.
        /// </summary>
        private List<string> _connectionStringPool = new List<string>();
        private List<string> _onlineNetworkHosts = new List<string>();
        /// <summary>
        /// Hosts that answered the ping; filled concurrently by CheckIp under a lock.
        /// </summary>
        private List<string> _allAgentsIp = new List<string>();

        public AgentsScannerService(LocationService locationService)
        {
            _locationService = locationService;
        }

        public AgentsScannerInfo GetAgentsScannerInfo() => _agentsScannerInfo;


        public async Task<bool> StartScanAgents()
        {
            // Returns false without scanning when a scan is already marked running; otherwise
            // returns true at once, before any probing has happened.
            if (_agentsScannerInfo.IsRunning) return false;

            // Not awaited, so the caller gets its answer while the scan continues in the
            // background.
            Task.Run(() => ScanAgents());

            return true;
        }

        public bool AddAgent(string addr)
        {
            try
            {
                // If creating or updating the agent throws, the method returns false and the
                // address stays in AvailableAgents.
                Agent agent = _locationService.CreateAgent();
                agent.Addr = addr;
                _locationService.UpdateAgent(agent);
                _agentsScannerInfo.AvailableAgents.Remove(addr);
                _locationService.UpdateAgentsScannerInfo(_agentsScannerInfo);
            }
            catch
            {
                return false;
            }

            return true;
        }

        private async Task ScanAgents()
        {
            _agentsScannerInfo.IsRunning = true;
            _locationService.UpdateAgentsScannerInfo(_agentsScannerInfo);

            await SearchAvailableIp();
            await AnalyzeAvailableIp();

            _agentsScannerInfo.IsRunning = false;
            _locationService.UpdateAgentsScannerInfo(_agentsScannerInfo);
        }

        private async Task SearchAvailableIp()
        {
            // Clears the results of any earlier scan, so each scan starts from an empty pool and
            // empty lists.
            _connectionStringPool.Clear();
            _allAgentsIp.Clear();
            _agentsScannerInfo.AvailableAgents.Clear();

            GetNetworkInfo();

            // Caps probes in flight at 10. The loop waits for a free slot before starting each
            // CheckIp, and CheckIp releases the slot in finally, even when its request fails.
            var maxConcurrentTasks = 10;
            var semaphore = new SemaphoreSlim(maxConcurrentTasks);

            List<Task> ScannerTasks = new List<Task>();
            for (int i = 0; i < _connectionStringPool.Count; i++)
            {
                await semaphore.WaitAsync();
                ScannerTasks.Add(CheckIp(_connectionStringPool[i], semaphore));
            }

            await Task.WhenAll(ScannerTasks);
        }

        private async Task AnalyzeAvailableIp()
        {
            // Addresses already held by known agents; agents without a Model are ignored.
            var addrList = LocationService.Agents.Values
            .Where(agent => agent.Model != null)
            .Select(agent => agent.Model.Addr)
            .ToList();

            foreach (var agentIp in _allAgentsIp)
            {
                if (!addrList.Contains(agentIp))
                {
                    _agentsScannerInfo.AvailableAgents.Add(agentIp);
                }
            }
        }

        private void GetNetworkInfo()
        {
            // The port comes from a freshly constructed Agent, so only its default port is probed.
            _port = new Agent().Port.ToString();

            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface networkInterface in networkInterfaces)
            {
                if (networkInterface.OperationalStatus == OperationalStatus.Up &&
                    networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                    networkInterface.NetworkInterfaceType != NetworkInterfaceType.Tunnel &&
                    networkInterface.NetworkInterfaceType != NetworkInterfaceType.Unknown)
                {
                    // Adapters whose description mentions virtual, VMware or VPN are skipped; the
                    // match ignores case.
                    if (networkInterface.Description.ToLower().Contains("virtual") ||
                        networkInterface.Description.ToLower().Contains("vmware") ||
                        networkInterface.Description.ToLower().Contains("openvpn") ||
                        networkInterface.Description.ToLower().Contains("vpn"))
                        continue;

                    IPInterfaceProperties ipInterfaceProperties = networkInterface.GetIPProperties();
                    foreach (UnicastIPAddressInformation address in ipInterfaceProperties.UnicastAddresses)
                    {
                        // Only IPv4 addresses are expanded, because the math in FillIpPool works
                        // on four address bytes.
                        if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            FillIpPool(address.Address.ToString(), address.IPv4Mask.ToString());
                        }
                    }
                }
            }
        }

        private void FillIpPool(string ipAddress, string subnetMask)
        {
            var ip = IPAddress.Parse(ipAddress);
            var mask = IPAddress.Parse(subnetMask);

            var ipBytes = ip.GetAddressBytes();
            var maskBytes = mask.GetAddressBytes();

            var network = ipBytes.Zip(maskBytes, (b1, b2) => (byte)(b1 & b2)).ToArray();
            var broadcast = ipBytes.Zip(maskBytes, (b1, b2) => (byte)(b1 | (b2 ^ 0xFF))).ToArray();

            int amountIps = 1;
            for (int i = 0; i < 4; i++)
                amountIps = amountIps * ((maskBytes[i] ^ 0xFF) + 1);

            if (amountIps < 2)
                return;

            var ipPool = new string[amountIps - 2];

            // Offsets run from 1 to amountIps-2, which skips the network address (offset 0) and
            // the broadcast address (the last offset).
            for (int i = 1; i < amountIps - 1; i++)
            {
                var currentIp = network
                    .Select((b, index) => (byte)(b + ((i >> (8 * (3 - index))) & 0xFF)))
                    .ToArray();

                ipPool[i - 1] = (String.Join(".", currentIp));
            }
            _connectionStringPool.AddRange(ipPool);
        }

        private async Task CheckIp(string connectionString, SemaphoreSlim semaphore)
        {
            try
            {
                var url = $"http://{connectionString}:{_port}/Echo/Ping";
                using (var client = new HttpClient())
                {
                    // A one-second timeout keeps an unreachable host from holding a slot for long.
                    // The timeout throws, the empty catch swallows it, and that address is simply
                    // not recorded.
                    client.Timeout = TimeSpan.FromSeconds(1);
                    var response = await client.GetAsync(url);
                    if (response.IsSuccessStatusCode)
                    {
                        // Up to 10 probes finish concurrently, so additions to the shared list are
                        // serialized.
                        lock (_allAgentsIp)
                        {
                            _allAgentsIp.Add(connectionString);
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // Runs on success and on failure, so the loop in SearchAvailableIp always gets the
                // slot back.
                semaphore.Release();
            }
        }

    }
}
