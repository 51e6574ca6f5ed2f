/*
 * Supplies the processes an app launches, each with a name, an executable path relative to the
 * app's folder, and launch arguments. An instance is a GET request to app/{Id}/processes whose
 * reply is read as a list of ProcessInfo. The static Get method returns a table written in code
 * and never contacts the server. Get builds new lists on every call, so a caller can change the
 * result without affecting later calls. Most entries list three processes named Server, Admin and
 * Client; the comments on each case say where an entry departs from that layout.
 */
using System;
using System.Collections.Generic;
using Talmetia.Model;

namespace Talmetia.API.Internal.App
{
    /// <summary>
    /// The type argument makes the reply a List&lt;ProcessInfo&gt;. The only per-instance state is
    /// the Uri, which is fixed once in the constructor.
    /// </summary>
    public class GetDefaultProcesses : GetMethod<List<ProcessInfo>>
    {
        /// <summary>
        /// Get-only auto-property set in the constructor, so an instance always targets the app it
        /// was built for.
        /// </summary>
        protected override string Uri { get; }
        public GetDefaultProcesses(AppInfo app)
        {
            // Only app.Id is read, so a null app throws NullReferenceException here, when the
            // request object is built. For example, an app with Id 7 gives the path
            // app/7/processes.
            Uri = $"app/{app.Id}/processes";
        }

        /// <summary>
        /// Static table keyed by app id. Because the lists are written in code, a change to an
        /// app's processes has to be made here by hand. That change is kept apart from whatever
        /// app/{Id}/processes returns.
        /// </summary>
        [Obsolete]        
        public static List<ProcessInfo> Get(AppInfo app)
        {
            // Switches on the raw numeric id. Named cases cast AppIdentifiers members to long, and
            // three cases use bare literals. C# rejects duplicate case labels, so no
            // AppIdentifiers member handled here shares a value with 4, 5 or 6 or with another
            // listed member.
            switch (app.Id)
            {
                // CityZ runs a server executable with -log. Its Admin and Client entries run the
                // same client executable and differ only in -clienttype=admin versus
                // -clienttype=backpack.
                case (long) AppIdentifiers.CityZ:
                    // A new list and new ProcessInfo objects are created on each call, so nothing
                    // is shared between callers.
                    return new List<ProcessInfo>
                    {
                        new ProcessInfo
                        {
                            // Each Guid.Parse reads a fixed literal, so a given app always gets
                            // the same process Ids. AppId is the only field copied from the
                            // argument.
                            Id = Guid.Parse("82A1A5EA-BBB0-484C-8B79-CF1B2A46AD3C"),
                            AppId = app.Id,
                            Name = "Server",
                            Path = @"WindowsNoEditor\CityZ\Binaries\Win64\CityZServer.exe",
                            Args = "-log",
                        },
                        new ProcessInfo
                        {
                            Id = Guid.Parse("C1F8A978-FD0F-4E67-AB4D-3C51AA01AF16"),
                            AppId = app.Id,
                            Name = "Admin",
                            Path = @"WindowsNoEditor\CityZ\Binaries\Win64\CityZ.exe",
                            Args = "-serverip=127.0.0.1 -clienttype=admin",
                        },
                        new ProcessInfo
                        {
                            Id = Guid.Parse("4784CB2C-C962-4E32-B7B4-CBB99CA1D3A2"),
                            AppId = app.Id,
                            Name = "Client",
                            Path = @"WindowsNoEditor\CityZ\Binaries\Win64\CityZ.exe",
                            Args = "-serverip=127.0.0.1 -clienttype=backpack",
                        }
                    };
                // Adventure uses the same three-process layout as CityZ, with every path under the
                // Adventure folder.
                case (long) AppIdentifiers.Adventure:
                    return new List<ProcessInfo>
                    {
                        new ProcessInfo
                        {
                            Id = Guid.Parse("6A49B016-F97B-4805-A478-1DF7DBA19509"),
                            AppId = app.Id,
                            Name = "Server",
                            Path = @"WindowsNoEditor\Adventure\Binaries\Win64\AdventureServer.exe",
                            Args = "-log",
                        },
                        new ProcessInfo
                        {
                            Id = Guid.Parse("4234682E-F3C1-41D6-B83F-17EAB417CDF1"),
                            AppId = app.Id,
                            Name = "Admin",
                            Path = @"WindowsNoEditor\Adventure\Binaries\Win64\Adventure.exe",
                            Args = "-serverip=127.0.0.1 -clienttype=admin",
                        },
                        new ProcessInfo
                        {
                            Id = Guid.Parse("D24F137E-7E8F-46A0-8259-3A090D3BCC5E"),
                            AppId = app.Id,
                            Name = "Client",
                            Path = @"WindowsNoEditor\Adventure\Binaries\Win64\Adventure.exe",
                            Args = "-serverip=127.0.0.1 -clienttype=backpack",
                        }
                    };
                // SciFi uses the same layout again, under the SciFi folder.
                case (long) AppIdentifiers.SciFi:
                    return new List<ProcessInfo>
                    {
                        new ProcessInfo
                        {
                            Id = Guid.Parse("C1CFC0BD-9E4C-442C-BA9C-49E2AB4FEDF0"),
                            AppId = app.Id,
                            Name = "Server",
                            Path = @"WindowsNoEditor\SciFi\Binaries\Win64\SciFiServer.exe",
                            Args = "-log",
                        },
                        new ProcessInfo
                        {
                            Id = Guid.Parse("07BFF3CB-95D6-4C32-BDF1-0B5ABF8DF0F5"),
                            AppId = app.Id,
                            Name = "Admin",
                            Path = @"WindowsNoEditor\SciFi\Binaries\Win64\SciFi.exe",
                            Args = "-serverip=127.0.0.1 -clienttype=admin",
                        },
                        new ProcessInfo
                        {
                            Id = Guid.Parse("9FF8C7D2-5119-412C-9C63-C0E979FEFB6B"),
                            AppId = app.Id,
                            Name = "Client",
                            Path = @"WindowsNoEditor\SciFi\Binaries\Win64\SciFi.exe",
                            Args = "-serverip=127.0.0.1 -clienttype=backpack",
                        }
                    };
                // Id 5 repeats the CityZ paths and arguments exactly but with different Guids. The
                // launched commands are identical to the CityZ case, yet the process Ids are not.
                case 5:
                    return new List<ProcessInfo>
                    {
                        new ProcessInfo
                        {
                            Id = Guid.Parse("A804BAB4-43B4-4F18-88E9-93412732F833"),
                            AppId = app.Id,
                            Name = "Server",
                            Path = @"WindowsNoEditor\CityZ\Binaries\Win64\CityZServer.exe",
                            Args = "-log",
                        },
                        new ProcessInfo
                        {
                            Id = Guid.Parse("99CE4195-C31E-408E-AFEC-CB7B858BBE62"),
                            AppId = app.Id,
                            Name = "Admin",
                            Path = @"WindowsNoEditor\CityZ\Binaries\Win64\CityZ.exe",
                            Args = "-serverip=127.0.0.1 -clienttype=admin",
                        },
                        new ProcessInfo
                        {
                            Id = Guid.Parse("EC0A2935-1319-4AED-8196-495D44AB5420"),
                            AppId = app.Id,
                            Name = "Client",
                            Path = @"WindowsNoEditor\CityZ\Binaries\Win64\CityZ.exe",
                            Args = "-serverip=127.0.0.1 -clienttype=backpack",
                        }
                    };
                // Id 6 likewise repeats the SciFi paths and arguments under new Guids.
                case 6:
                    return new List<ProcessInfo>
                    {
                        new ProcessInfo
                        {
                            Id = Guid.Parse("223B6AEF-CBC0-4BDE-B0E6-476D9F25E4E6"),
                            AppId = app.Id,
                            Name = "Server",
                            Path = @"WindowsNoEditor\SciFi\Binaries\Win64\SciFiServer.exe",
                            Args = "-log",
                        },
                        new ProcessInfo
                        {
                            Id = Guid.Parse("7C305A44-5AD5-4B1D-9520-519EA1371D00"),
                            AppId = app.Id,
                            Name = "Admin",
                            Path = @"WindowsNoEditor\SciFi\Binaries\Win64\SciFi.exe",
                            Args = "-serverip=127.0.0.1 -clienttype=admin",
                        },
                        new ProcessInfo
                        {
                            Id = Guid.Parse("129511AE-4491-4634-8159-DB32778CAADA"),
                            AppId = app.Id,
                            Name = "Client",
                            Path = @"WindowsNoEditor\SciFi\Binaries\Win64\SciFi.exe",
                            Args = "-serverip=127.0.0.1 -clienttype=backpack",
                        }
                    };
                // Id 4 returns a single Client process with no Server or Admin entry. Its
                // arguments put a space after -serverip and add port 3000 and -vr, unlike the
                // -serverip= form used in the other entries.
                case 4:
                    return new List<ProcessInfo>
                    {
                        new ProcessInfo
                        {
                            Id = Guid.Parse("EF3CFFA6-D116-459A-B6FD-03E50D8C5672"),
                            AppId = app.Id,
                            Name = "Client",
                            Path = @"WindowsNoEditor\SciFi\Binaries\Win64\SciFi.exe",
                            Args = "-serverip 127.0.0.1:3000 -vr",
                        }
                    };
                // PlatformProject follows the standard three-process layout under the
                // PlatformProject folder.
                case (long) AppIdentifiers.PlatformProject:
                    return new List<ProcessInfo>
                    {
                        new ProcessInfo
                        {
                            Id = Guid.Parse("2ABC75F6-EDD9-49A2-AFEE-7ECD6717F387"),
                            AppId = app.Id,
                            Name = "Server",
                            Path = @"WindowsNoEditor\PlatformProject\Binaries\Win64\PlatformProjectServer.exe",
                            Args = "-log",
                        },
                        new ProcessInfo
                        {
                            Id = Guid.Parse("FD87F8C8-E8D9-403C-A8D1-ABE5BA0C22B1"),
                            AppId = app.Id,
                            Name = "Admin",
                            Path = @"WindowsNoEditor\PlatformProject\Binaries\Win64\PlatformProject.exe",
                            Args = "-serverip=127.0.0.1 -clienttype=admin",
                        },
                        new ProcessInfo
                        {
                            Id = Guid.Parse("A21BD3E4-F767-45F4-A8CC-8FC7B8347BAA"),
                            AppId = app.Id,
                            Name = "Client",
                            Path = @"WindowsNoEditor\PlatformProject\Binaries\Win64\PlatformProject.exe",
                            Args = "-serverip=127.0.0.1 -clienttype=backpack",
                        }
                    };
                // In DragonProject the folder and executable names are written Dragon_Project,
                // with an underscore, unlike the member name.
                case (long) AppIdentifiers.DragonProject:
                    return new List<ProcessInfo>
                    {
                        new ProcessInfo
                        {
                            Id = Guid.Parse("A8B30CC2-7150-4ACA-A573-699E52823758"),
                            AppId = app.Id,
                            Name = "Server",
                            Path = @"WindowsNoEditor\Dragon_Project\Binaries\Win64\Dragon_ProjectServer.exe",
                            Args = "-log",
                        },
                        new ProcessInfo
                        {
                            Id = Guid.Parse("593CF9CA-E556-41B9-8C8A-C9CAD0E4E529"),
                            AppId = app.Id,
                            Name = "Admin",
                            Path = @"WindowsNoEditor\Dragon_Project\Binaries\Win64\Dragon_Project.exe",
                            Args = "-serverip=127.0.0.1 -clienttype=admin",
                        },
                        new ProcessInfo
                        {
                            Id = Guid.Parse("59A6CE17-D810-457E-80BF-67FAEBEC8361"),
                            AppId = app.Id,
                            Name = "Client",
                            Path = @"WindowsNoEditor\Dragon_Project\Binaries\Win64\Dragon_Project.exe",
                            Args = "-serverip=127.0.0.1 -clienttype=backpack",
                        }
                    };
                // PVP and NewPVP fall through to one list, so both apps get processes with the
                // same three Guids and differ only in AppId. Any lookup by process Id alone would
                // find the same entry for either app.
                case (long) AppIdentifiers.PVP:
                case (long) AppIdentifiers.NewPVP:
                    return new List<ProcessInfo>
                    {
                        new ProcessInfo
                        {
                            Id = Guid.Parse("53D797FF-F05B-4821-85AC-67292D54312A"),
                            AppId = app.Id,
                            Name = "Server",
                            Path = @"WindowsNoEditor\PVP\Binaries\Win64\PVPServer.exe",
                            Args = "-log",
                        },
                        new ProcessInfo
                        {
                            Id = Guid.Parse("59655024-56EC-48F7-9F6A-F7AE0376B065"),
                            AppId = app.Id,
                            Name = "Admin",
                            Path = @"WindowsNoEditor\PVP\Binaries\Win64\PVP.exe",
                            Args = "-serverip=127.0.0.1 -clienttype=admin",
                        },
                        new ProcessInfo
                        {
                            Id = Guid.Parse("1BBDC038-D1A7-4BFD-8EBE-74572552D743"),
                            AppId = app.Id,
                            Name = "Client",
                            Path = @"WindowsNoEditor\PVP\Binaries\Win64\PVP.exe",
                            Args = "-serverip=127.0.0.1 -clienttype=backpack",
                        }
                    };
                // The Exhibition case runs its server from the WindowsServer folder while the
                // clients stay under WindowsNoEditor. Its client arguments pass the address and
                // options as a single ?-separated string instead of -serverip and -clienttype
                // flags.
                case (long) AppIdentifiers.CityZExhibitionEventProject:
                    return new List<ProcessInfo>
                    {
                        new ProcessInfo
                        {
                            Id = Guid.Parse("564FA388-074F-44A6-9F3B-95318C03AE0A"),
                            AppId = app.Id,
                            Name = "Server",
                            Path = @"WindowsServer\CityZ\Binaries\Win64\CityZServer.exe",
                            Args = "-log",
                        },
                        new ProcessInfo
                        {
                            Id = Guid.Parse("0DAE3AE3-8F10-4CFA-ABB7-54C1B9352746"),
                            AppId = app.Id,
                            Name = "Admin",
                            Path = @"WindowsNoEditor\CityZ\Binaries\Win64\CityZ.exe",
                            Args = "127.0.0.1?clienttype=admin -log -windowed",
                        },
                        new ProcessInfo
                        {
                            Id = Guid.Parse("6ee413d6-fd60-465e-98de-e985474c033c"),
                            AppId = app.Id,
                            Name = "Client",
                            Path = @"WindowsNoEditor\CityZ\Binaries\Win64\CityZ.exe",
                            Args = "127.0.0.1?clienttype=backpack?id=1?mesh=1",

                        }
                    };
                // This entry has two processes instead of three. One Arena.exe run takes both
                // roles through -server -admin, and the Client runs the same executable with empty
                // Args. The Path has no folder part.
                case (long) AppIdentifiers.CafeManagamentVRPC:
                    return new List<ProcessInfo>
                    {
                        new ProcessInfo
                        {
                            Id = Guid.Parse("F4324BF3-A150-4CB5-88D2-B84933FABED2"),
                            AppId = app.Id,
                            Name = "Server, Admin",
                            Path = @"Arena.exe",
                            Args = "-server -admin"
                        },
                        new ProcessInfo
                        {
                            Id = Guid.Parse("1F83913B-CC40-44F9-AEE5-E8CF397F6067"),
                            AppId = app.Id,
                            Name = "Client",
                            Path = @"Arena.exe",
                            Args = ""
                        }
                    };
                // SurvivalProject returns null rather than a list or an exception. Callers must
                // therefore handle null separately from the ArgumentException thrown for ids with
                // no case.
                case (long) AppIdentifiers.SurvivalProject:
                    return null;
                // HolodeckSandbox reuses the Adventure executables. Its Args hold tokens in
                // ($Name) form such as ($TrackingType), ($Agent.Trackers) and ($App.Language),
                // which this method returns exactly as written. Its Client points at a fixed
                // private-range address instead of the loopback address the Admin uses.
                case (long)AppIdentifiers.HolodeckSandbox:
                    return new List<ProcessInfo>
                    {
                        new ProcessInfo
                        {
                            Id = Guid.Parse("1670ACC8-6646-4614-9FC7-13DAA178C6D0"),
                            AppId = app.Id,
                            Name = "Server",
                            Path = @"WindowsNoEditor\Adventure\Binaries\Win64\AdventureServer.exe",
                            Args = "-log ($TrackingType)",
                        },
                        new ProcessInfo
                        {
                            Id = Guid.Parse("D79FD040-264C-48DF-ADB9-3A37BDFF0B14"),
                            AppId = app.Id,
                            Name = "Admin",
                            Path = @"WindowsNoEditor\Adventure\Binaries\Win64\Adventure.exe",
                            Args = "-serverip=127.0.0.1 -clienttype=admin",
                        },
                        new ProcessInfo
                        {
                            Id = Guid.Parse("040A41FF-1676-41EA-8EEB-89CD393CA28D"),
                            AppId = app.Id,
                            Name = "Client",
                            Path = @"WindowsNoEditor\Adventure\Binaries\Win64\Adventure.exe",
                            Args = "-serverip=192.168.88.200 -clienttype=backpack -vr -log ($Agent.Trackers) ($TrackingType) ($App.Language)"
                        }
                    };
                // CityZHolodeckSession mixes the two CityZ layouts: WindowsServer for the server
                // and WindowsNoEditor for the clients. Like the sandbox case, it carries
                // unexpanded ($...) tokens and a fixed private-range Client address.
                case (long)AppIdentifiers.CityZHolodeckSession:
                    return new List<ProcessInfo>
                    {
                        new ProcessInfo
                        {
                            Id = Guid.Parse("FD864F6E-AA8B-4C23-8722-E0A19104E7D3"),
                            AppId = app.Id,
                            Name = "Server",
                            Path = @"WindowsServer\CityZ\Binaries\Win64\CityZServer.exe",
                            Args = "-log ($Agent.Trackers)",
                        },
                        new ProcessInfo
                        {
                            Id = Guid.Parse("60BE0BDF-AB2F-4939-BDD2-1BAC18C71C89"),
                            AppId = app.Id,
                            Name = "Admin",
                            Path = @"WindowsNoEditor\CityZ\Binaries\Win64\CityZ.exe",
                            Args = "-serverip=127.0.0.1 -clienttype=admin",
                        },
                        new ProcessInfo
                        {
                            Id = Guid.Parse("C833493E-AD70-41B4-AEEA-A2B36F913B30"),
                            AppId = app.Id,
                            Name = "Client",
                            Path = @"WindowsNoEditor\CityZ\Binaries\Win64\CityZ.exe",
                            Args = "-serverip=192.168.88.200 -clienttype=backpack -vr -log ($Agent.Trackers) ($TrackingType)"
                        }
                    };
                // HolodeckStore launches the Hub executables. The Client Args end with a trailing
                // space, which is returned as written.
                case (long)AppIdentifiers.HolodeckStore:
                    return new List<ProcessInfo>
                    {
                        new ProcessInfo
                        {
                            // This Guid literal is lowercase; Guid.Parse accepts either case, so
                            // it parses the same way as the uppercase literals.
                            Id = Guid.Parse("75f1a33d-eeb7-4ec8-9f34-79e0417ebc48"),
                            AppId = app.Id,
                            Name = "Server",
                            Path = @"WindowsNoEditor\Hub\Binaries\Win64\HubServer.exe",
                            Args = "-log ($Agent.Trackers)",
                        },
                        new ProcessInfo
                        {
                            Id = Guid.Parse("2796ADB0-38BF-4D6D-8B62-89C9AC579A02"),
                            AppId = app.Id,
                            Name = "Admin",
                            Path = @"WindowsNoEditor\Hub\Binaries\Win64\Hub.exe",
                            Args = "-serverip=127.0.0.1 -clienttype=admin",
                        },
                        new ProcessInfo
                        {
                            Id = Guid.Parse("ABD3E011-E563-46AA-BD47-DDE43CBCB9BE"),
                            AppId = app.Id,
                            Name = "Client",
                            Path = @"WindowsNoEditor\Hub\Binaries\Win64\Hub.exe",
                            Args = "-serverip=192.168.88.200 -clienttype=backpack "
                        }
                    };
                // Any id without a case throws ArgumentException, with the id in the message and
                // Id as the parameter name. This differs from SurvivalProject, which returns null.
                default:
                    throw new ArgumentException($"Id not found: {app.Id}", "Id");
            }
        }
    }
}
