// Stand-in for the Talmetia service app on the headset (its gRPC service, Talmetia.Model.Service.V1.TalmetiaService,
// from the project's talmetia_service.proto): it answers from the headset's state in memory, the battery and the
// installed packages of HeadsetDevice, and keeps which package runs. No real device is called.
using System.Linq;
using System.Threading.Tasks;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Talmetia.Model.Service.V1;

namespace Stubs.Headset
{
    public class HeadsetService : TalmetiaService.TalmetiaServiceBase
    {
        private const string HomePackage = "com.oculus.vrshell";
        private readonly HeadsetDevice _headset;
        private string _activePackage = HomePackage;

        public HeadsetService(HeadsetDevice headset)
        {
            _headset = headset;
        }

        /// <summary>Builds the headset's gRPC service and starts it on 127.0.0.1:port.</summary>
        public static Server Start(int port, HeadsetDevice headset)
        {
            var server = new Server
            {
                Services = { TalmetiaService.BindService(new HeadsetService(headset)) },
                Ports = { new ServerPort("127.0.0.1", port, ServerCredentials.Insecure) }
            };
            server.Start();
            return server;
        }

        private SoftwareInfo Software()
        {
            lock (_headset)
            {
                var info = new SoftwareInfo
                {
                    HomePackage = new PackageInfo { Name = HomePackage, Version = _headset.Packages[HomePackage].VersionName },
                    IsVdActive = _activePackage == "VirtualDesktop.Android",
                    IsAlvrActive = _activePackage == "alvr.client.quest"
                };
                info.InstalledPackages.AddRange(_headset.Packages.Select(p => new PackageInfo { Name = p.Key, Version = p.Value.VersionName }));
                return info;
            }
        }

        public override Task<DeviceInfo> GetDeviceInfo(Empty request, ServerCallContext context)
        {
            return Task.FromResult(new DeviceInfo
            {
                HardwareInfo = new HardwareInfo { BatteryLevel = _headset.BatteryLevel },
                SoftwareInfoHash = Software().GetHashCode()
            });
        }

        public override Task<SoftwareInfo> GetSoftwareInfo(Empty request, ServerCallContext context)
        {
            return Task.FromResult(Software());
        }

        public override Task<StartActivityResponse> StartActivity(PackageInfo request, ServerCallContext context)
        {
            lock (_headset)
            {
                var installed = _headset.Packages.ContainsKey(request.Name);
                if (installed)
                    _activePackage = request.Name;
                return Task.FromResult(new StartActivityResponse { IsStarted = installed });
            }
        }

        public override Task<StartActivityResponse> IsPackageActive(PackageInfo request, ServerCallContext context)
        {
            lock (_headset)
                return Task.FromResult(new StartActivityResponse { IsStarted = _activePackage == request.Name });
        }
    }
}
