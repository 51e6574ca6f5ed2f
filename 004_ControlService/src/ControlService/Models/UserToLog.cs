/*
 * Holds a user's name and email together with a location gid for logging.
 */
using Talmetia.Model;

namespace ControlService.Models
{
    public class UserToLog
    {
        public UserToLog()
        { 
        }

        /// <summary>
        /// LocationGid is -1 when no location is given.
        /// </summary>
        public UserToLog(User user, int locationGid = -1)
        {
            Name = user.Name;
            Email = user.Email;
            LocationGid = locationGid;
        }

        public string Name { get; set; }
        public string Email { get; set; }
        public int LocationGid { get; set; }
    }
}
