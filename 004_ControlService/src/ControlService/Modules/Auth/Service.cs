/*
 * Keeps a single signed-in account in the first settings row of the database. Login sends the
 * credentials through AuthRequest and stores the profile with the password, token and login time
 * encrypted. It then raises UserChanged with the new user wrapped as a WebSocket message of type
 * User. At construction, Init decrypts the stored password and logs in again. GetCurrentUser
 * clears the stored account once the login time is more than seven days old, and otherwise returns
 * a copy without password or token. GetCurrentUser, Login and Logout each run under one shared
 * lock.
 */
using ControlService.DataBaseContext;
using ControlService.Modules.WebSocket;
using HTTPProtocol.Helpers;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Linq;
using System.Net;
using System.Runtime.ExceptionServices;
using Talmetia.API.Internal;
using Talmetia.API;
using Talmetia.Model;
using Talmetia.API.Internal.Access;

namespace ControlService.Modules.Auth
{
    public class AuthService
    {
        private readonly ConfigService _configService;
        private readonly ILogger log = Log.ForContext(typeof(AuthService))
            .ForContext("Location", Startup.CurrentLocationGid);
        /// <summary>
        /// Serialises the read-modify-write of the settings row, so login, logout and user checks
        /// do not interleave.
        /// </summary>
        private object _apiLock = new object();
        public event EventHandler UserChanged;

        public AuthService(ConfigService configService)
        {
            _configService = configService;
            log.Information($"AuthService initialization");
            Init();
        }

        public void Init()
        {
            using var dataContext = Startup.dataContext;
            var user = dataContext.SettingsItems.FirstOrDefault()?.User;
            if (user != null)
            {
                try 
                {
                    // A null result means the stored password could not be decrypted, so the
                    // stored account is cleared and no login is attempted.
                    var currentPassword = Decrypt(dataContext.SettingsItems.FirstOrDefault().User.Password);
                    if (currentPassword == null)
                    {
                        Logout();
                        log.Error($"Error on decryption. Relogin is nedded");
                        return;
                    }
                    // The out error is discarded here because Login logs its own failures.
                    // Exceptions raised outside Login, such as from decryption, are logged by the
                    // catch below.
                    Login(dataContext.SettingsItems.FirstOrDefault().User.Email,
                        currentPassword,
                        out var error);
                }
                catch (Exception e)
                {
                    log.Error(e.Message);
                }
            }
            log.Information($"AuthService init DONE");
        }

        private string Decrypt(string cryptedPassword)
        {
            var decrpted = CryptoHelper.Decrypt(cryptedPassword, nameof(Decrypt));
            // An output equal to its input is treated as a failed decryption and reported as null.
            if(decrpted == cryptedPassword) 
                return null;
            return decrpted;
        }

        /// <summary>
        /// return current user or null but user has not be set
        /// </summary>
        /// <returns></returns>
        public User GetCurrentUser()
        {
            using var dataContext = Startup.dataContext;
            lock (_apiLock)
            {
                // A missing or unparsable login date skips the age check. A parsable one more than
                // seven days old (say 8 days) clears the stored user, saves and returns null.
                var loginDateStr = CryptoHelper.Decrypt(dataContext.SettingsItems.FirstOrDefault()?.LoginDate, nameof(GetCurrentUser));
                if(DateTime.TryParse(loginDateStr, out DateTime loginDate))
                    if ((DateTime.Now - loginDate).TotalDays > 7)
                    {
                        log.Information($"Reset user {dataContext.SettingsItems.FirstOrDefault()?.User?.Email}");
                        var settings = dataContext.SettingsItems.FirstOrDefault();
                        settings.User = null;
                        dataContext.SettingsItems.Update(settings);
                        dataContext.SaveChanges();
                        return null;
                    }
                var user = dataContext.SettingsItems.FirstOrDefault()?.User;
                if (user != null)
                {
                    // Only profile fields are copied, so the encrypted password and token are not
                    // handed out by this method.
                    User returnUser = new User 
                    { 
                        Avatar = user.Avatar, 
                        Email = user.Email, 
                        Name = user.Name, 
                        Role = user.Role,
                        Token = null,
                        Password = null
                    };
                    return returnUser;
                }
                return null;
            };
        }

        public User Login(ControlService.Web.Model.User user, out string error)
        {
            return Login(user.Email, user.Password, out error);
        }
        
        public User Login(string email, string password, out string error)
        {
            using var dataContext = Startup.dataContext;
            lock (_apiLock)
            {
                User user = null;
                error = null;
                try
                {
                    var amsReq = new AuthRequest(email, password);
                    // Blocking on the task wraps failures in AggregateException. Rethrowing the
                    // base exception with its original stack lets the typed catch blocks below
                    // match ApiException, HttpRequestException or TimeoutException.
                    try { user = amsReq.PostAsync().Result; } catch (AggregateException e) { ExceptionDispatchInfo.Throw(e.GetBaseException()); }
                
                    var tmp = dataContext.SettingsItems.FirstOrDefault();
                    if (user != null)
                    {
                        // The stored copy holds the password and token encrypted, while the caller
                        // receives the user object returned by the request.
                        var settingsUser = new User
                        {
                            Avatar = user.Avatar,
                            Email = user.Email,
                            Name = user.Name, 
                            Role = user.Role,
                            Password = CryptoHelper.Encrypt(password, nameof(Login)),
                            Token = CryptoHelper.Encrypt(user.Token, nameof(Login))
                        };
                        // Without a settings row nothing is saved, but UserChanged is still
                        // raised.
                        if (tmp != null)
                        {
                            tmp.User = settingsUser;
                            tmp.LoginDate = CryptoHelper.Encrypt(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), nameof(Login));
                            dataContext.SettingsItems.Update(tmp);
                            dataContext.SaveChanges();
                        }

                        // update user settings in the webserver
                        UserChanged?.Invoke(this,
                            new WebSocketMessage<User>
                            {
                                Body = settingsUser,
                                Type = MessageType.User
                            });
                    }
                    else
                    {
                        // A null reply from the request is treated as rejected credentials.
                        error = "Invalid login name or password";
                    }
                    return user;
                }
                catch (ApiException ex)
                {
                    error = ex.Message;
                    log.Error($"{error}");
                }
                catch (System.Net.Http.HttpRequestException ee)
                {
                    // For a wrapped WebException, its message is passed to the caller; any other
                    // cause gets a generic text.
                    if (ee.InnerException is WebException)
                    {
                        error = (ee.InnerException as WebException).Message;
                        log.Error($"{error}");
                    }
                    else
                    {
                        log.Error(ee.Message);
                        error = "HttpRequestException";
                    }
                }
                catch (TimeoutException)
                {
                    error = "Server is taking too long to respond, please try again later";
                    log.Error($"{error}");
                }
                catch (Exception e)
                {
                    log.Error(e.Message);
                    error = "Unknown error";
                }

                // Reached after one of the catches, returning the user as assigned so far, with
                // error set.
                return user;
            }
        }

        public bool Logout()
        {
            using var dataContext = Startup.dataContext;
            lock (_apiLock)
            {
                var settings = dataContext.SettingsItems.FirstOrDefault();
                // Returns false when there is no settings row or no stored user, so logging out
                // twice changes nothing the second time.
                if (settings != null && settings.User != null)
                {
                    settings.User = null;
                    dataContext.SettingsItems.Update(settings);
                    dataContext.SaveChanges();
                    return true;
                }
                return false;
            }
        }
    }
}
