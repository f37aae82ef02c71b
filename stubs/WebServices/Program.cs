// Stand-in for the Foresight web service and the E6 web API (sign-in / game servers these machines
// can't reach). HTTPS on 127.0.0.1:8443 with the committed stand-in.pem / stand-in.key, reached
// through the CONNECT proxy on 127.0.0.1:8888. State is in memory; each request is printed as one
// line: method, path with query, compact body.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace PRIBEVIO.E6.Stubs.WebServices
{
    /// <summary>
    /// Serves imitations of two web APIs over HTTPS on the loopback interface, plus a CONNECT proxy
    /// that opens tunnels only to their two host names and refuses every other target. A middleware
    /// buffers each request body into the context items, where the handlers parse it again, and
    /// prints one line per request. One API tracks play sessions keyed by a header token, with
    /// shots and their club data. The other creates accounts, signs them in with 30-day bearer
    /// tokens, and reads or patches profiles. All state lives in static dictionaries behind one
    /// lock and is lost on restart; unmatched requests get a 404 in the shared error shape.
    /// </summary>
    public static class Program
    {
        const int HttpsPort = 8443;
        const int ProxyPort = 8888;
        const string ForesightHost = "api.foresightsports.com";
        const string E6Host = "api.e6golf.com";
        const string E6BaseURL = "https://" + E6Host + "/";

        static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        static readonly object Gate = new object();

        static readonly Dictionary<string, ForesightSession> Sessions = new Dictionary<string, ForesightSession>();
        static readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
        static readonly Dictionary<string, Token> Tokens = new Dictionary<string, Token>();

        class ForesightSession
        {
            public string Token;
            public JsonObject Start;
            public JsonObject End;
            public bool Open = true;
            public readonly Dictionary<string, Shot> Shots = new Dictionary<string, Shot>();
        }

        class Shot
        {
            public JsonObject Body;
            public JsonObject Club;
        }

        class Account
        {
            public string Id, Customer, Password, Email, PhoneNumber, DateCreated;
            public string[] Permissions;
            public string Bio, CountryAlpha3, DisplayName, FamilyName, Gender, GivenName, Handedness, ProfileImageID, Username;
            public int? Handicap;
        }

        class Token
        {
            public string AccountId;
            public DateTime ExpiresAt;
        }

        public static async Task Main(string[] args)
        {
            string dir = AppContext.BaseDirectory;
            using var pem = X509Certificate2.CreateFromPemFile(Path.Combine(dir, "stand-in.pem"), Path.Combine(dir, "stand-in.key"));
            var certificate = X509CertificateLoader.LoadPkcs12(pem.Export(X509ContentType.Pkcs12), null);

            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = dir });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, HttpsPort, listen => listen.UseHttps(certificate)));
            var app = builder.Build();

            app.Use(async (context, next) =>
            {
                context.Request.EnableBuffering();
                using (var reader = new StreamReader(context.Request.Body, Encoding.UTF8, false, 4096, true))
                    context.Items["body"] = await reader.ReadToEndAsync();
                context.Request.Body.Position = 0;
                string body = Compact((string)context.Items["body"]);
                Print(context.Request.Method + " " + context.Request.Path + context.Request.QueryString + (body.Length == 0 ? "" : " " + body));
                await next(context);
            });

            app.MapPost("/api/session/play/start", StartSession).RequireHost(ForesightHost);
            app.MapPost("/api/shot/play", ShotPlay).RequireHost(ForesightHost);
            app.MapPost("/api/shot/club", ShotClub).RequireHost(ForesightHost);
            app.MapPost("/api/session/play/end", EndSession).RequireHost(ForesightHost);

            app.MapPost("/users", CreateUser).RequireHost(E6Host);
            app.MapPost("/authentications", SignIn).RequireHost(E6Host);
            app.MapGet("/users/{id}", (HttpContext context, string id) => GetUser(context, id)).RequireHost(E6Host);
            app.MapGet("/me", (HttpContext context) => GetUser(context, null)).RequireHost(E6Host);
            app.MapMethods("/users/{id}", new[] { "PATCH" }, (HttpContext context, string id) => UpdateUser(context, id)).RequireHost(E6Host);
            app.MapMethods("/me", new[] { "PATCH" }, (HttpContext context) => UpdateUser(context, null)).RequireHost(E6Host);

            app.MapFallback((HttpContext context) => Error(404, "not_found", "No such endpoint: " + context.Request.Method + " " + context.Request.Host + context.Request.Path));

            await app.StartAsync();
            var proxy = new TcpListener(IPAddress.Loopback, ProxyPort);
            proxy.Start();
            Print($"stand-in ready: https 127.0.0.1:{HttpsPort}, proxy 127.0.0.1:{ProxyPort}");
            _ = Task.Run(() => AcceptProxyClients(proxy));
            await app.WaitForShutdownAsync();
            proxy.Stop();
        }

        static void Print(string line)
        {
            Console.Out.WriteLine(line);
            Console.Out.Flush();
        }

        static string Compact(string body)
        {
            if (string.IsNullOrWhiteSpace(body))
                return "";
            try
            {
                var node = JsonNode.Parse(body);
                return node == null ? "null" : node.ToJsonString(JsonOptions);
            }
            catch (JsonException)
            {
                return body.Replace("\r", " ").Replace("\n", " ");
            }
        }

        static string NewId() => Guid.NewGuid().ToString();

        static IResult Json(int status, JsonNode node) => Results.Text(node.ToJsonString(JsonOptions), "application/json", Encoding.UTF8, status);

        /// <summary>
        /// The one error shape for both services: the E6 client reads it as its Error class.
        /// </summary>
        static IResult Error(int status, string code, string detail)
            => Json(status, new JsonObject { ["id"] = NewId(), ["code"] = code, ["status"] = status.ToString(), ["detail"] = detail });

        static bool ReadBody(HttpContext context, out JsonObject body, out IResult error)
        {
            body = null;
            error = null;
            try
            {
                body = JsonNode.Parse((string)context.Items["body"]) as JsonObject;
            }
            catch (JsonException)
            {
            }
            if (body == null)
                error = Error(400, "bad_request", "The body must be a JSON object.");
            return body != null;
        }

        /// <summary>
        /// The value of the first property called name (any case), at the top level or nested.
        /// </summary>
        static string Find(JsonNode node, string name)
        {
            if (node is JsonObject obj)
            {
                foreach (var property in obj)
                    if (string.Equals(property.Key, name, StringComparison.OrdinalIgnoreCase) && property.Value != null)
                        return property.Value is JsonValue value && value.TryGetValue(out string text) ? text : property.Value.ToJsonString();
                foreach (var property in obj)
                {
                    string found = Find(property.Value, name);
                    if (found != null)
                        return found;
                }
            }
            else if (node is JsonArray array)
            {
                foreach (var item in array)
                {
                    string found = Find(item, name);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        static string Field(JsonObject body, string name) => body[name] is JsonValue value && value.TryGetValue(out string text) ? text : null;

        // ---- Foresight -------------------------------------------------------------------------

        static string ForesightToken(HttpContext context)
        {
            string header = context.Request.Headers.Authorization.ToString().Trim();
            const string scheme = "FS-Authorization-Token";
            if (!header.StartsWith(scheme, StringComparison.OrdinalIgnoreCase))
                return null;
            string token = header.Substring(scheme.Length).Trim();
            return token.Length == 0 ? null : token;
        }

        /// <summary>
        /// Checks the token and body and finds the open session the body names, which must have
        /// been opened with the same token.
        /// </summary>
        static bool OpenSession(HttpContext context, out JsonObject body, out string sessionId, out ForesightSession session, out IResult error)
        {
            body = null;
            sessionId = null;
            session = null;
            string token = ForesightToken(context);
            if (token == null)
                error = Error(401, "unauthorized", "Missing or empty FS-Authorization-Token.");
            else if (ReadBody(context, out body, out error))
            {
                sessionId = Find(body, "SessionID");
                if (sessionId == null)
                    error = Error(400, "missing_session", "The body has no SessionID.");
                else if (!Sessions.TryGetValue(sessionId, out session) || session.Token != token)
                    error = Error(404, "unknown_session", "No session " + sessionId + " for this token.");
                else if (!session.Open)
                    error = Error(409, "session_closed", "Session " + sessionId + " is closed.");
            }
            return error == null;
        }

        static IResult StartSession(HttpContext context)
        {
            string token = ForesightToken(context);
            if (token == null)
                return Error(401, "unauthorized", "Missing or empty FS-Authorization-Token.");
            if (!ReadBody(context, out JsonObject body, out IResult error))
                return error;
            string id = NewId();
            lock (Gate)
                Sessions[id] = new ForesightSession { Token = token, Start = body };
            context.Response.Headers["FS-SessionID"] = id;
            return Json(200, new JsonObject { ["SessionID"] = id });
        }

        static IResult ShotPlay(HttpContext context)
        {
            lock (Gate)
            {
                if (!OpenSession(context, out JsonObject body, out string sessionId, out ForesightSession session, out IResult error))
                    return error;
                string shotId = NewId();
                session.Shots[shotId] = new Shot { Body = body };
                return Json(200, JsonValue.Create(shotId));
            }
        }

        static IResult ShotClub(HttpContext context)
        {
            lock (Gate)
            {
                if (!OpenSession(context, out JsonObject body, out string sessionId, out ForesightSession session, out IResult error))
                    return error;
                string shotId = Find(body, "ShotID");
                if (shotId == null)
                    return Error(400, "missing_shot", "The body has no ShotID.");
                if (!session.Shots.TryGetValue(shotId, out Shot shot))
                    return Error(404, "unknown_shot", "No shot " + shotId + " in session " + sessionId + ".");
                shot.Club = body;
                return Json(200, new JsonObject { ["SessionID"] = sessionId, ["ShotID"] = shotId });
            }
        }

        static IResult EndSession(HttpContext context)
        {
            lock (Gate)
            {
                if (!OpenSession(context, out JsonObject body, out string sessionId, out ForesightSession session, out IResult error))
                    return error;
                session.Open = false;
                session.End = body;
                return Json(200, new JsonObject { ["SessionID"] = sessionId, ["Closed"] = true, ["Shots"] = session.Shots.Count });
            }
        }

        // ---- E6 web API ------------------------------------------------------------------------

        static string Digits(string phone) => phone == null ? null : new string(phone.Where(char.IsDigit).ToArray());

        static bool SameEmail(string a, string b) => a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        static bool SamePhone(string a, string b) => !string.IsNullOrEmpty(Digits(a)) && Digits(a) == Digits(b);

        static JsonObject IssueToken(Account account)
        {
            DateTime now = DateTime.UtcNow;
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
            var issued = new Token { AccountId = account.Id, ExpiresAt = now.AddDays(30) };
            Tokens[token] = issued;
            return new JsonObject
            {
                ["expiresAt"] = issued.ExpiresAt.ToString("o"),
                ["id"] = NewId(),
                ["issuedAt"] = now.ToString("o"),
                ["subjectID"] = account.Id,
                ["subjectType"] = "user",
                ["token"] = token,
            };
        }

        static JsonObject CreateOrLogin(Account account, JsonObject authentication) => new JsonObject
        {
            ["activated"] = true,
            ["authentication"] = authentication,
            ["dateCreated"] = account.DateCreated,
            ["href"] = E6BaseURL + "users/" + account.Id,
            ["id"] = account.Id,
            ["permissions"] = new JsonArray(account.Permissions.Select(p => (JsonNode)p).ToArray()),
            ["phoneNumber"] = account.PhoneNumber,
            ["profileImage"] = ProfileImage(account),
        };

        static JsonObject ProfileImage(Account account) => account.ProfileImageID == null ? null : new JsonObject
        {
            ["id"] = account.ProfileImageID,
            ["imageURL"] = E6BaseURL + "images/" + account.ProfileImageID,
            ["name"] = null,
        };

        static JsonObject UpdateMeOrUser(Account account) => new JsonObject
        {
            ["activated"] = true,
            ["bio"] = account.Bio,
            ["countryAlpha3"] = account.CountryAlpha3,
            ["dateCreated"] = account.DateCreated,
            ["displayName"] = account.DisplayName,
            ["email"] = account.Email,
            ["familyName"] = account.FamilyName,
            ["gender"] = account.Gender,
            ["givenName"] = account.GivenName,
            ["handedness"] = account.Handedness,
            ["href"] = E6BaseURL + "users/" + account.Id,
            ["id"] = account.Id,
            ["phoneCountryCode"] = null,
            ["phoneNumber"] = account.PhoneNumber,
            ["preferences"] = account.Handicap == null ? null : new JsonObject { ["handicap"] = account.Handicap.Value },
            ["profileImage"] = ProfileImage(account),
            ["quickStats"] = new JsonObject
            {
                ["averageDriveDistance"] = 0, ["averagePuttDistance"] = 0, ["bestDriveDistance"] = 0, ["bestPuttDistance"] = 0,
                ["drivingAccuracy"] = 0, ["greenInRegulation"] = 0, ["holesPlayed"] = 0, ["shotCount"] = 0,
            },
            ["username"] = account.Username,
        };

        static IResult CreateUser(HttpContext context)
        {
            if (!ReadBody(context, out JsonObject body, out IResult error))
                return error;
            string email = Field(body, "email"), phone = Field(body, "phoneNumber"), customer = Field(body, "customer"), password = Field(body, "password");
            bool limited = body["permissions"] is JsonArray permissions && permissions.Any(p => p is JsonValue value && value.TryGetValue(out string text) && text == "LIMITEDUSER");
            if (string.IsNullOrWhiteSpace(email) && string.IsNullOrWhiteSpace(phone))
                return Error(400, "missing_field", "An email or phoneNumber is required.");
            if (limited && string.IsNullOrWhiteSpace(customer))
                return Error(400, "missing_field", "A limited user needs the customer field.");
            if (!limited && (string.IsNullOrWhiteSpace(email) || string.IsNullOrEmpty(password)))
                return Error(400, "missing_field", "A full user needs email and password.");
            lock (Gate)
            {
                if (email != null && Accounts.Values.Any(a => SameEmail(a.Email, email)))
                    return Error(409, "duplicate_email", "An account with email " + email + " already exists.");
                if (phone != null && Accounts.Values.Any(a => SamePhone(a.PhoneNumber, phone)))
                    return Error(409, "duplicate_phone", "An account with phone number " + phone + " already exists.");
                var account = new Account
                {
                    Id = NewId(),
                    Customer = limited ? customer : null,
                    Password = limited ? null : password,
                    Email = email,
                    PhoneNumber = phone,
                    DisplayName = Field(body, "displayName"),
                    Handedness = Field(body, "handedness"),
                    Permissions = limited ? new[] { "LIMITEDUSER" } : new string[0],
                    DateCreated = DateTime.UtcNow.ToString("o"),
                };
                Accounts[account.Id] = account;
                return Json(201, CreateOrLogin(account, IssueToken(account)));
            }
        }

        /// <summary>
        /// The four sign-in bodies are told apart by their fields: customer marks a limited user,
        /// password a full one. The client reads the e-mail limited form and the phone full form
        /// as CreateOrLogin, the other two as a bare Authentication.
        /// </summary>
        static IResult SignIn(HttpContext context)
        {
            if (!ReadBody(context, out JsonObject body, out IResult error))
                return error;
            string email = Field(body, "email"), phone = Field(body, "phoneNumber"), username = Field(body, "username");
            string customer = Field(body, "customer"), password = Field(body, "password");
            if (customer == null && password == null)
                return Error(400, "missing_field", "Sign-in needs a customer (limited user) or a password (full user).");
            lock (Gate)
            {
                Account account;
                bool nested;
                if (customer != null)
                {
                    nested = email != null;
                    if (email == null && phone == null)
                        return Error(400, "missing_field", "A limited sign-in needs an email or phoneNumber.");
                    account = email != null ? Accounts.Values.FirstOrDefault(a => SameEmail(a.Email, email)) : Accounts.Values.FirstOrDefault(a => SamePhone(a.PhoneNumber, phone));
                    if (account == null)
                        return Error(404, "not_found", "No account for " + (email ?? phone) + ".");
                    if (account.Customer != customer)
                        return Error(401, "invalid_credentials", "Wrong customer for " + (email ?? phone) + ".");
                }
                else
                {
                    nested = phone != null;
                    string login = email ?? username ?? phone;
                    if (login == null)
                        return Error(400, "missing_field", "A full sign-in needs an email, username or phoneNumber.");
                    account = email != null ? Accounts.Values.FirstOrDefault(a => SameEmail(a.Email, email))
                        : username != null ? Accounts.Values.FirstOrDefault(a => username == a.Username || SameEmail(a.Email, username))
                        : Accounts.Values.FirstOrDefault(a => SamePhone(a.PhoneNumber, phone));
                    if (account == null)
                        return Error(404, "not_found", "No account for " + login + ".");
                    if (account.Password == null || account.Password != password)
                        return Error(401, "invalid_credentials", "Wrong password for " + login + ".");
                }
                JsonObject authentication = IssueToken(account);
                return Json(201, nested ? CreateOrLogin(account, authentication) : authentication);
            }
        }

        /// <summary>
        /// The account of a valid, unexpired bearer token; call inside the lock.
        /// </summary>
        static Account Bearer(HttpContext context, out IResult error)
        {
            error = null;
            string header = context.Request.Headers.Authorization.ToString().Trim();
            string token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : "";
            if (token.Length == 0)
                error = Error(401, "unauthorized", "Missing bearer token.");
            else if (!Tokens.TryGetValue(token, out Token known))
                error = Error(401, "unauthorized", "Unknown bearer token.");
            else if (known.ExpiresAt <= DateTime.UtcNow)
                error = Error(401, "token_expired", "The bearer token has expired.");
            else
                return Accounts[known.AccountId];
            return null;
        }

        /// <summary>
        /// id null means "me": the token's own account, with an optional userID (query or body)
        /// that must name that same account.
        /// </summary>
        static IResult GetUser(HttpContext context, string id)
        {
            lock (Gate)
            {
                Account me = Bearer(context, out IResult error);
                if (me == null)
                    return error;
                if (id == null)
                {
                    string userID = context.Request.Query["userID"].ToString();
                    if (userID.Length > 0 && userID != me.Id)
                        return Error(403, "forbidden", "userID " + userID + " is not the signed-in account.");
                    return Json(200, UpdateMeOrUser(me));
                }
                if (!Accounts.TryGetValue(id, out Account account))
                    return Error(404, "not_found", "No user " + id + ".");
                return Json(200, UpdateMeOrUser(account));
            }
        }

        static IResult UpdateUser(HttpContext context, string id)
        {
            lock (Gate)
            {
                Account me = Bearer(context, out IResult error);
                if (me == null)
                    return error;
                if (!ReadBody(context, out JsonObject body, out error))
                    return error;
                string target = id ?? Field(body, "userID");
                if (id != null && !Accounts.ContainsKey(id))
                    return Error(404, "not_found", "No user " + id + ".");
                if (!string.IsNullOrEmpty(target) && target != me.Id)
                    return Error(403, "forbidden", "The signed-in account may not change user " + target + ".");
                string username = Field(body, "username");
                if (username != null && Accounts.Values.Any(a => a != me && a.Username == username))
                    return Error(409, "duplicate_username", "Username " + username + " is taken.");

                me.Bio = Field(body, "bio") ?? me.Bio;
                me.CountryAlpha3 = Field(body, "countryAlpha3") ?? me.CountryAlpha3;
                me.DisplayName = Field(body, "displayName") ?? me.DisplayName;
                me.FamilyName = Field(body, "familyName") ?? me.FamilyName;
                me.Gender = Field(body, "gender") ?? me.Gender;
                me.GivenName = Field(body, "givenName") ?? me.GivenName;
                me.Handedness = Field(body, "handedness") ?? me.Handedness;
                me.ProfileImageID = Field(body, "profileImageID") ?? me.ProfileImageID;
                me.Username = username ?? me.Username;
                if (body["preferences"] is JsonObject preferences && preferences["handicap"] is JsonValue handicap && handicap.TryGetValue(out int value))
                    me.Handicap = value;
                return Json(200, UpdateMeOrUser(me));
            }
        }

        // ---- CONNECT proxy ---------------------------------------------------------------------

        static async Task AcceptProxyClients(TcpListener listener)
        {
            while (true)
            {
                Socket client;
                try
                {
                    client = await listener.AcceptSocketAsync();
                }
                catch (Exception)
                {
                    return; // listener stopped
                }
                _ = Task.Run(() => Tunnel(client));
            }
        }

        /// <summary>
        /// Reads the request head byte by byte, so nothing after it (the TLS hello) is consumed,
        /// then tunnels to the HTTPS port for the two known hosts and refuses anything else.
        /// </summary>
        static async Task Tunnel(Socket client)
        {
            using (client)
            {
                var head = new StringBuilder();
                var one = new byte[1];
                while (head.Length < 8192 && !head.ToString().EndsWith("\r\n\r\n"))
                {
                    if (await client.ReceiveAsync(one, SocketFlags.None) == 0)
                        return;
                    head.Append((char)one[0]);
                }
                string[] request = head.ToString().Split("\r\n")[0].Split(' ');
                string target = request.Length == 3 ? request[1].ToLowerInvariant() : "";
                if (request[0] != "CONNECT" || (target != ForesightHost + ":443" && target != E6Host + ":443"))
                {
                    Print(string.Join(" ", request) + " refused");
                    await client.SendAsync(Encoding.ASCII.GetBytes("HTTP/1.1 403 Forbidden\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"), SocketFlags.None);
                    return;
                }
                using var server = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                await server.ConnectAsync(IPAddress.Loopback, HttpsPort);
                await client.SendAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"), SocketFlags.None);
                await Task.WhenAll(Pump(client, server), Pump(server, client));
            }
        }

        static async Task Pump(Socket from, Socket to)
        {
            var buffer = new byte[16384];
            try
            {
                int read;
                while ((read = await from.ReceiveAsync(buffer, SocketFlags.None)) > 0)
                    await to.SendAsync(buffer.AsMemory(0, read), SocketFlags.None);
                to.Shutdown(SocketShutdown.Send);
            }
            catch (Exception)
            {
                // One side failed: close both, which ends the other direction too.
                from.Close();
                to.Close();
            }
        }
    }
}
