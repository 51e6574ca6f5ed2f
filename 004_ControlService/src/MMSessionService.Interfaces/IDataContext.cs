using Microsoft.EntityFrameworkCore;
using MMSessionService.Models;

namespace MMSessionService.Interfaces
{
    /// <summary>
    /// The tables of the local matchmaking service.
    /// </summary>
    public interface IDataContext
    {
        DbSet<MaMaSessionDescription> Sessions { get; set; }
        DbSet<HMDArgsBind> HMDArgsBinds { get; set; }
    }
}
