// Placeholder, not part of the program: the one member of MaMaService (ServicesNew/.../MaMa/MaMaService.cs) that the
// sessions call, so that TalmetiaSessionBehaviour builds before the matchmaking part does. It starts no matchmaking
// session. Delete it as soon as MaMaService is in the build.
using System;
using System.Threading.Tasks;
using MMSessionService.Models;

namespace ControlService.Modules.MaMa
{
    public class MaMaService
    {
        public static Task<bool> StartMMSession(MaMaSessionDescription sessionDescription)
        {
            throw new NotSupportedException("Matchmaking is not in the build yet");
        }
    }
}
