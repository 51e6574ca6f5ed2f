/*
 * Cloud user as the login answer gives it: a token, account details and a role whose Permissions
 * dictionary maps a name to four flags, for create, read, update and delete.
 */
using System.Collections.Generic;

namespace Talmetia.Model
{
    /// <summary>
    /// The cloud user: the login answer, also kept in the settings as JSON.
    /// </summary>
    public class User
    {
        public string Token { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public string Avatar { get; set; }
        public UserRole Role { get; set; }
    }

    public class UserRole
    {
        public string Name { get; set; }
        public Dictionary<string, Permission> Permissions { get; set; }
    }

    public class Permission
    {
        public bool IsCanCreate { get; set; }
        public bool IsCanRead { get; set; }
        public bool IsCanUpdate { get; set; }
        public bool IsCanDelete { get; set; }
    }
}
