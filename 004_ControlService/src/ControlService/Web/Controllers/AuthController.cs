/*
 * Handles login, logout and current-user requests by calling the injected AuthService for each;
 * only Login builds its own response from the service's output error.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using ControlService.Modules.Auth;
using ControlService.Web.Model;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Serilog;

namespace ControlService.Web.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class AuthController : ControllerBase
    {
        private readonly AuthService _authService;

        public AuthController(AuthService authService)
        {
            _authService = authService;
        }

        [HttpPost]
        [Route("Login")]
        public async Task<HttpResponseMessage> Login(User user)
        {
            // Login hands back its payload plus an error text; a null or empty error counts as
            // success.
            var apiResponse = _authService.Login(user, out string error);

            var responseMessage = new HttpResponseMessage(HttpStatusCode.OK);

            // On failure the message gets status 401 and the error in an "error" header with no
            // body; on success it stays 200 with the payload serialized to JSON.
            if (!string.IsNullOrEmpty(error))
            {
                responseMessage.StatusCode = HttpStatusCode.Unauthorized;
                responseMessage.Headers.Add("error", error);
            }
            else
            {
                responseMessage.Content = new StringContent(JsonConvert.SerializeObject(apiResponse));
            }

            return responseMessage;
        }

        [HttpPost]
        [Route("Logout")]
        public bool Logout()
        {
            return _authService.Logout();
        }

        [HttpGet]
        [Route("GetCurrentUser")]
        public Talmetia.Model.User GetCurrentUser()
        {
            return _authService.GetCurrentUser();
        }
    }
}
