/*
 * Logs in by POSTing email and password to login. It then stores the returned token as the
 * Authorization header of the HttpClient that every request type shares, so all later calls carry
 * it until Logout clears it.
 */
using System.Collections.Generic;
using System.Net.Http.Headers;
using Talmetia.Model;
using Newtonsoft.Json;

namespace Talmetia.API.Internal
{
    public class AuthRequest : PostMethod<User>
    {
        public AuthRequest(string email, string pass)
        {
            Email = email;
            Password = pass;
        }

        protected override string Uri => "login";

        /// <summary>
        /// Email
        /// </summary>
        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>
        /// Password
        /// </summary>
        [JsonProperty("password")]
        public string Password { get; set; }

        /// <summary>
        /// The reply's email, name and role are filled in locally. The name is the part of Email
        /// before '@', and the role is Admin with create, read, update and delete on four areas,
        /// all sharing one Permission instance.
        /// </summary>
        protected override User ProcessResponse(string response)
        {
            var user = base.ProcessResponse(response);
            Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Token", user.Token);
            var perm = new Permission
            {
                IsCanCreate = true,
                IsCanRead = true,
                IsCanUpdate = true,
                IsCanDelete = true
            };
            user.Email = Email;
            if (Email == "dev.user@studio.example") user.Avatar = "https://git.studio.example/uploads/-/system/user/avatar/35/avatar.png";
            // Email must contain '@'. Otherwise IndexOf returns -1 and Substring throws.
            user.Name = Email.Substring(0, Email.IndexOf('@'));
            user.Role = new UserRole
            {
                Name = "Admin",
                Permissions = new Dictionary<string, Permission>
                {
                    {"Session", perm},
                    {"App", perm},
                    {"Agent", perm},
                    {"Configuration", perm}
                }
            };
            return user;
        }

        /// <summary>
        /// Becomes true once any login has set the shared header, whichever instance made that
        /// login.
        /// </summary>
        public static bool IsLoggedIn => Client.DefaultRequestHeaders.Authorization != null;

        public static void Logout()
        {
            Client.DefaultRequestHeaders.Authorization = null;
        }
    }
}
