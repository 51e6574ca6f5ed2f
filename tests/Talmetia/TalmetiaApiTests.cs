/*
 * Starts one Talmetia cloud stub for the test process and points the TALMETIA_DOMAIN variable at
 * it. It exposes a login with fixed credentials. The tests share the API's login token, so they
 * run without parallel runs. They cover login and the location list, query parameters of the
 * schedule request, and opening, updating and closing a booking session.
 */
using System.Net;
using System.Net.Sockets;
using Stubs.Talmetia;
using Talmetia.API;
using Talmetia.API.Internal;
using Talmetia.API.Internal.Session;
using Talmetia.Model;
using Xunit;

namespace ControlService.Tests.TalmetiaApi
{
    /// <summary>
    /// One cloud stand-in for the test process; TALMETIA_DOMAIN points 005's requests at it.
    /// </summary>
    public static class TalmetiaCloud
    {
        public const string Email = "operator@arena.example", Password = "arena-pass";

        /// <summary>
        /// Finds a free loopback port by briefly listening on port 0, then starts the stub there.
        /// The environment variable is set before the domain is returned, so code that reads
        /// TALMETIA_DOMAIN after the first use of Domain gets the stub's address.
        /// </summary>
        private static readonly Lazy<string> domain = new(() =>
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            TalmetiaStub.Start(port);
            Environment.SetEnvironmentVariable("TALMETIA_DOMAIN", $"http://127.0.0.1:{port}");
            return $"http://127.0.0.1:{port}";
        });

        public static string Domain => domain.Value;

        public static Task<User> Login() => new AuthRequest(Email, Password).PostAsync(0);
    }

    /// <summary>
    /// The login token is one header of the shared client: tests that use the cloud run alone.
    /// </summary>
    [CollectionDefinition("Talmetia cloud", DisableParallelization = true)]
    public class TalmetiaCloudCollection
    {
    }

    [Collection("Talmetia cloud")]
    public class TalmetiaApiTests
    {
        /// <summary>
        /// Reading Domain in the constructor starts the stub before any test sends a request.
        /// </summary>
        public TalmetiaApiTests() => _ = TalmetiaCloud.Domain;

        [Fact]
        public async Task Login_sets_the_token_that_the_location_list_needs()
        {
            // Logging out first makes the test start without a token, whichever test ran before.
            AuthRequest.Logout();
            // .Result wraps the failure in an AggregateException, so the ApiException is found
            // through GetBaseException.
            var refused = Assert.ThrowsAny<Exception>(() => new GetLocationListRequest().GetAsync(maxRetries: 0).Result);
            Assert.IsType<ApiException>(refused.GetBaseException());
            var wrongPassword = Assert.ThrowsAny<Exception>(() => new AuthRequest(TalmetiaCloud.Email, "wrong").PostAsync(0).Result);
            Assert.Contains("Unauthorized", Assert.IsType<ApiException>(wrongPassword.GetBaseException()).Message);
            Assert.False(AuthRequest.IsLoggedIn);

            var user = await TalmetiaCloud.Login();
            Assert.False(string.IsNullOrEmpty(user.Token));
            Assert.Equal("operator", user.Name);
            Assert.True(AuthRequest.IsLoggedIn);

            var locations = await new GetLocationListRequest(isSelectedLocation: true).GetAsync(maxRetries: 0, forceRefresh: true);
            var location = Assert.Single(locations);
            Assert.Equal(101UL, location.Id);
            // The location has playgrounds 11 and 12, and the second one is a menu playground with
            // its own token.
            Assert.Equal(new long[] { 11, 12 }, location.Playgrounds.Select(p => p.Id));
            Assert.Equal(PlaygroundType.Menu, location.Playgrounds[1].Type);
            Assert.Equal("hall-b-token", location.Playgrounds[1].Token);
        }

        [Fact]
        public async Task Get_puts_the_request_properties_into_the_query()
        {
            await TalmetiaCloud.Login();
            // The true argument asks for the schedule with its orders; the second request leaves
            // it out and gets the same two items with empty orders.
            var withOrders = await new GetScheduleListByPlayground(11, true).GetAsync(needDispose: true, 0);
            var withoutOrders = await new GetScheduleListByPlayground(11).GetAsync(true, 0);

            Assert.Equal(new ulong?[] { 5001, 5002 }, withOrders.Select(i => i.BookingSessionId));
            Assert.Equal("CityZ", withOrders[0].Orders.Single().Game.Name);
            Assert.Equal(2, withoutOrders.Count);
            Assert.All(withoutOrders, i => Assert.Empty(i.Orders));
        }

        [Fact]
        public async Task A_booking_session_is_opened_updated_and_closed()
        {
            await TalmetiaCloud.Login();
            var session = new Session
            {
                Id = Guid.NewGuid(), AppId = 1, PlaygroundId = 11, PlayersCount = 2,
                SessionType = SessionType.Promo, Started = DateTime.UtcNow
            };

            var opened = await new StartSessionRequest(session).PutAsync();
            Assert.Equal(session.Id, opened.Id);
            Assert.Equal(SessionType.Promo, opened.SessionType);
            // The count is changed locally first, so the update and close responses show that 4
            // players were sent.
            session.PlayersCount = 4;
            Assert.Equal(4, (await new UpdateNativeSession(session).PostAsync(0)).PlayersCount);
            // UpdateSessionRequest closes the session, and the closed session comes back with
            // Ended set.
            var closed = await new UpdateSessionRequest(session).PostAsync();
            Assert.NotNull(closed.Ended);
            Assert.Equal(4, closed.PlayersCount);
            // An unknown session id is refused with an ApiException.
            await Assert.ThrowsAsync<ApiException>(() => new UpdateSessionRequest(Guid.NewGuid()).PostAsync());
        }
    }
}
