/*
 * Exercises the web API client and player sign-in over HTTP: account creation of four kinds, the
 * sign-in routes, profile reads and updates, error responses and the network failure path. It also
 * checks that a Response holds exactly one of success and error. Player.E6Upsert must sign in,
 * push local details and keep a token unless its expiry is past or near.
 */
using System;
using System.Net;
using PRIBEVIO.E6.Players;
using Xunit;
using WebE6 = PRIBEVIO.E6.WebServices.E6;
using Requests = PRIBEVIO.E6.WebServices.E6.API.Requests;

namespace PRIBEVIO.E6.Tests
{
    /// <summary>
    /// The E6 web API client and player sign-in, against the web stand-in.
    /// </summary>
    public class WebTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so Web.Ensure runs before every test here.
        /// </summary>
        public WebTests()
        {
            Web.Ensure();
        }

        /// <summary>
        /// Every player gets the same "fs-token" second argument; only the PlayerData varies.
        /// </summary>
        private static Player NewPlayer(PlayerData data) => new Player(data, "fs-token");

        [Fact]
        public void AccountsAreCreatedSignedInReadAndUpdated()
        {
            // A GUID in "N" form (32 hex digits) makes the address unique per run, and the "l" and
            // "n" prefixes derive two more unique addresses from it.
            string email = Guid.NewGuid().ToString("N") + "@example.com";
            // Seven fixed digits plus a random number from 100 to 998, since Next's upper bound is
            // excluded.
            var full = WebE6.CreateFullUserWithPhoneNumber(new Requests.CreateFullUserWithPhoneNumber { email = email, password = "pw", displayName = "Full", phoneNumber = "5550001" + Random.Shared.Next(100, 999) });
            Assert.True(full.Successful);
            Assert.True(WebE6.CreateLimitedUserByEmail(new Requests.CreateLimitedUserByEmail { email = "l" + email, displayName = "Lim" }).Successful);
            Assert.True(WebE6.CreateLimitedUserByPhoneNumber(new Requests.CreateLimitedUserByPhoneNumber { phoneNumber = "5559" + Random.Shared.Next(100000, 999999), displayName = "Lim" }).Successful);
            Assert.True(WebE6.CreateFullUserWithoutPhoneNumber(new Requests.CreateFullUserWithoutPhoneNumber { email = "n" + email, password = "pw", displayName = "NoPhone" }).Successful);

            var byEmail = WebE6.LoginFullUserWithoutPhoneNumber(new Requests.LoginFullUserWithoutPhoneNumber { email = email, username = email, password = "pw" });
            var byPhone = WebE6.LoginFullUserWithPhoneNumber(new Requests.LoginFullUserWithPhoneNumber { phoneNumber = full.ResponseSuccess.phoneNumber, email = email, password = "pw" });
            var limited = WebE6.LoginLimitedUserByEmail(new Requests.LoginLimitedUserByEmail { email = "l" + email });
            // Both sign-in routes must return the id from account creation, though the phone route
            // nests subjectID under authentication.
            Assert.Equal(full.ResponseSuccess.id, byEmail.ResponseSuccess.subjectID);
            Assert.Equal(full.ResponseSuccess.id, byPhone.ResponseSuccess.authentication.subjectID);
            Assert.False(string.IsNullOrEmpty(limited.ResponseSuccess.authentication.token));
            // Tokens must last more than two days from now.
            Assert.True(DateTime.Parse(byEmail.ResponseSuccess.expiresAt) > DateTime.Now.AddDays(2));

            string token = byEmail.ResponseSuccess.token, id = full.ResponseSuccess.id;
            Assert.Equal("Renamed", WebE6.UpdateMe(new Requests.UpdateMe { AuthBearerToken = token, displayName = "Renamed" }).ResponseSuccess.displayName);
            // Preferences travel as a nested E6ConnectPreferences object; the read below shows
            // both updates kept, with the original email.
            Assert.Equal(9, WebE6.UpdateUser(new Requests.UpdateUser { AuthBearerToken = token, userID = id, preferences = new WebE6.API.E6ConnectPreferences { handicap = 9 } }).ResponseSuccess.preferences.handicap);
            var got = WebE6.GetUser(new Requests.Secure.GetUser { AuthBearerToken = token, userID = id }).ResponseSuccess;
            Assert.Equal(("Renamed", 9, email), (got.displayName, got.preferences.handicap, got.email));
            Assert.Equal(id, WebE6.GetMe(new Requests.Secure.GetMe { AuthBearerToken = token, userID = id }).ResponseSuccess.id);
        }

        [Fact]
        public void RefusalsComeBackAsErrorsWithDetail()
        {
            string email = Web.NewFullAccount();
            var wrongPassword = WebE6.LoginFullUserWithoutPhoneNumber(new Requests.LoginFullUserWithoutPhoneNumber { email = email, username = email, password = "wrong" });
            var unknown = WebE6.LoginLimitedUserByPhoneNumber(new Requests.LoginLimitedUserByPhoneNumber { phoneNumber = "1" });
            var badToken = WebE6.GetMe(new Requests.Secure.GetMe { AuthBearerToken = "bad" });
            // Loose widens each typed response to Response<object> so one loop checks all three
            // refusals.
            foreach (var refused in new WebE6.Response<object>[] { Loose(wrongPassword), Loose(unknown), Loose(badToken) })
            {
                Assert.False(refused.Successful);
                Assert.Null(refused.ResponseSuccess);
                Assert.False(string.IsNullOrWhiteSpace(refused.ResponseError.detail));
            }

            // A service that cannot be reached throws its network error.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
            try
            {
                Assert.Throws<WebException>(() => WebE6.GetMe(new Requests.Secure.GetMe { AuthBearerToken = "bad" }));
            }
            finally
            {
                Web.Ensure();
            }
        }

        /// <summary>
        /// Rebuilds the response with its raw text, error and success unchanged; Factory accepts a
        /// refusal because it carries an error and a null success.
        /// </summary>
        private static WebE6.Response<object> Loose<T>(WebE6.Response<T> r) => WebE6.Response<object>.Factory(r.RawResponse, r.ResponseError, r.ResponseSuccess);

        [Fact]
        public void ResponseNeedsExactlyOneOfSuccessAndError()
        {
            // Neither set, then both set: each must throw exactly Exception, since Assert.Throws
            // does not accept derived types.
            Assert.Throws<Exception>(() => WebE6.Response<object>.Factory("", null, null));
            Assert.Throws<Exception>(() => WebE6.Response<object>.Factory("", new WebE6.API.Responses.Error(), new object()));
        }

        [Fact]
        public void UpsertSignsInFullAndLimitedPlayersAndPushesTheirDetails()
        {
            var full = NewPlayer(new PlayerData { E6UserType = E6UserType.Full, E6FullUserEmail = Web.NewFullAccount(), E6FullUserPassword = "secret", LocalPlayerName = "Ann", LocalPlayerHandedness = PRIBEVIO.SDK.Handedness.Left, LocalPlayerHandicap = 12 });
            var limited = NewPlayer(new PlayerData { E6UserType = E6UserType.Limited, E6LimitedUserPhoneNumber = Web.NewLimitedAccount(), LocalPlayerName = "Bo" });
            foreach (var player in new[] { full, limited })
            {
                // On failure the returned error becomes the assertion message; on success it must
                // be null.
                Assert.True(player.E6Upsert(out string error), error);
                Assert.Null(error);
            }
            var pushed = WebE6.GetMe(new Requests.Secure.GetMe { AuthBearerToken = full.E6SecurityToken, userID = full.E6Guid }).ResponseSuccess;
            // Left handedness arrives as the string "left", and handicap 12 as set locally.
            Assert.Equal(("Ann", "left", 12), (pushed.displayName, pushed.handedness, pushed.preferences.handicap));
            // The limited player's GetMe passes only the token, with no userID.
            Assert.Equal("Bo", WebE6.GetMe(new Requests.Secure.GetMe { AuthBearerToken = limited.E6SecurityToken }).ResponseSuccess.displayName);
        }

        [Fact]
        public void UpsertSignsInAgainOnlyWhenTheTokenIsNotUsable()
        {
            var player = NewPlayer(new PlayerData { E6UserType = E6UserType.Full, E6FullUserEmail = Web.NewFullAccount(), E6FullUserPassword = "secret", LocalPlayerName = "Cy" });
            Assert.True(player.E6Upsert(out _));
            string token = player.E6SecurityToken;
            // A second upsert while the token is still valid keeps the same token.
            Assert.True(player.E6Upsert(out _));
            Assert.Equal(token, player.E6SecurityToken);

            // An expiry a day in the past and one only a day ahead both force a new sign-in, each
            // giving a token different from the one before.
            foreach (var expiry in new[] { DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1) })
            {
                player.E6SecurityTokenExpiration = expiry;
                Assert.True(player.E6Upsert(out string error), error);
                Assert.NotEqual(token, player.E6SecurityToken);
                token = player.E6SecurityToken;
            }
        }

        [Fact]
        public void UpsertFailuresReturnTheMessageToShow()
        {
            var cases = new (PlayerData data, string message)[]
            {
                (new PlayerData { E6UserType = E6UserType.Full, E6FullUserEmail = "a@b.c" }, "Email and Password can not be empty"),
                (new PlayerData { E6UserType = E6UserType.Limited }, "Phone Number can not be empty"),
                (new PlayerData { E6UserType = E6UserType.Full, E6FullUserEmail = Web.NewFullAccount(), E6FullUserPassword = "wrong" }, "Error logging in E6 user ("),
                (new PlayerData { E6UserType = E6UserType.Full, E6FullUserEmail = Web.NewFullAccount(), E6FullUserPassword = "secret", E6Guid = "someone-else", E6SecurityToken = "stale", E6SecurityTokenExpiration = DateTime.Now.AddDays(30) }, "Error updating E6 user: "),
            };
            foreach (var (data, message) in cases)
            {
                Assert.False(NewPlayer(data).E6Upsert(out string error));
                // Messages are compared by prefix, since the login and update errors go on with
                // detail after the shown text.
                Assert.StartsWith(message, error);
            }
        }
    }
}
