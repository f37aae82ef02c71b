// Stand-in for the E6 simulator, so the bridge's code can run (not a simulator).
// It serves the TruSim (2483) and Range (2484) sockets the way the library's clients expect them,
// prints each message it receives ("trusim> ..." / "range> ..."), sends each JSON line typed on its
// standard input, and answers on its own only what the library asks of it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace E6Connect
{
    /// <summary>
    /// One connected client; messages both ways are ASCII JSON each ended by a zero byte.
    /// </summary>
    class Client
    {
        readonly Socket socket;
        readonly Endpoint endpoint;
        readonly object sendLock = new object();
        public string Challenge;

        public Client(Endpoint endpoint, Socket socket)
        {
            this.endpoint = endpoint;
            this.socket = socket;
        }

        public bool Send(string text)
        {
            byte[] message = Encoding.ASCII.GetBytes(text);
            byte[] bytes = new byte[message.Length + 1];
            message.CopyTo(bytes, 0);
            try
            {
                lock (sendLock)
                {
                    int sent = 0;
                    while (sent < bytes.Length)
                        sent += socket.Send(bytes, sent, bytes.Length - sent, SocketFlags.None);
                }
                return true;
            }
            catch (Exception e)
            {
                Program.Print("e6connect: " + endpoint.Name + " send failed: " + e.Message);
                return false;
            }
        }

        public void Close()
        {
            try { socket.Shutdown(SocketShutdown.Both); } catch (Exception) { }
            socket.Close();
        }

        public void ReadLoop()
        {
            byte[] buffer = new byte[32768];
            var pending = new MemoryStream();
            try
            {
                while (true)
                {
                    int read = socket.Receive(buffer);
                    if (read <= 0) break;
                    int start = 0;
                    for (int i = 0; i < read; i++)
                    {
                        if (buffer[i] != 0) continue;
                        pending.Write(buffer, start, i - start);
                        string message = Encoding.ASCII.GetString(pending.GetBuffer(), 0, (int)pending.Length);
                        pending.SetLength(0);
                        start = i + 1;
                        endpoint.Received(this, message);
                    }
                    pending.Write(buffer, start, read - start);
                }
            }
            catch (Exception)
            {
                // A closed or replaced connection ends here.
            }
            Close();
            endpoint.Disconnected(this);
        }
    }

    /// <summary>
    /// One listening port, serving one client at a time: a new connection replaces the old one.
    /// </summary>
    class Endpoint
    {
        public readonly string Name;
        readonly int port;
        readonly string key;
        readonly Action<Client, string, JObject> handle;
        readonly object clientLock = new object();
        Client current;

        public Endpoint(string name, int port, string key, Action<Client, string, JObject> handle)
        {
            Name = name;
            this.port = port;
            this.key = key;
            this.handle = handle;
        }

        public void Start()
        {
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        void AcceptLoop()
        {
            // A busy port is retried every 100 ms, so a new stand-in can start before the old one stops.
            TcpListener listener = null;
            bool told = false;
            while (listener == null)
            {
                try
                {
                    listener = new TcpListener(IPAddress.Loopback, port);
                    listener.Start();
                }
                catch (SocketException e)
                {
                    listener = null;
                    if (!told) Program.Print("e6connect: " + Name + " port " + port + " busy (" + e.Message + "), retrying");
                    told = true;
                    Thread.Sleep(100);
                }
            }
            Program.Print("e6connect: " + Name + " listening on 127.0.0.1:" + port);
            while (true)
            {
                Socket socket = listener.AcceptSocket();
                socket.NoDelay = true;
                var client = new Client(this, socket);
                Client old;
                lock (clientLock)
                {
                    old = current;
                    current = client;
                }
                old?.Close();
                Program.Print("e6connect: " + Name + " client connected");
                new Thread(client.ReadLoop) { IsBackground = true }.Start();
            }
        }

        public void Disconnected(Client client)
        {
            lock (clientLock)
            {
                if (current != client) return;
                current = null;
            }
            Program.Print("e6connect: " + Name + " client disconnected");
        }

        public void SendToCurrent(string text)
        {
            Client client;
            lock (clientLock) client = current;
            if (client == null)
                Program.Print("e6connect: no " + Name + " client connected, not sent");
            else
                client.Send(text);
        }

        public void CloseCurrent()
        {
            Client client;
            lock (clientLock) client = current;
            client?.Close();
        }

        public void Received(Client client, string message)
        {
            Program.Print(Name + "> " + message);
            JObject m = Program.ParseMessage(message);
            if (m == null)
            {
                Program.Print("e6connect: " + Name + " message is not JSON with a Type, ignored");
                return;
            }
            string type = (string)m["Type"];
            try
            {
                if (type == "Handshake")
                {
                    byte[] random = new byte[16];
                    RandomNumberGenerator.Fill(random);
                    client.Challenge = Convert.ToHexString(random);
                    client.Send(new JObject { ["Type"] = "Handshake", ["Challenge"] = client.Challenge }.ToString(Formatting.None));
                }
                else if (type == "Challenge")
                {
                    bool success = client.Challenge != null && (string)m["Hash"] == Sha256Hex(client.Challenge + key);
                    if (!success) Program.Print("e6connect: " + Name + " authentication failed");
                    client.Send(new JObject { ["Type"] = "Authentication", ["Success"] = success }.ToString(Formatting.None));
                }
                else
                    handle(client, type, m);
            }
            catch (Exception e)
            {
                Program.Print("e6connect: " + Name + " could not answer: " + e.Message);
            }
        }

        static string Sha256Hex(string text)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
        }
    }

    class RosterEntry
    {
        public string PlayerID;
        public string DisplayName;
        public string Handed;
        public JToken Handicap;
    }

    static class Program
    {
        static readonly object printLock = new object();
        static readonly List<RosterEntry> roster = new List<RosterEntry>();
        static volatile string lastEnvironment;
        static Endpoint trusim;
        static Endpoint range;

        static void Main()
        {
            trusim = new Endpoint("trusim", 2483, "YOUR_APP_SECRET", HandleTruSim);
            range = new Endpoint("range", 2484, "YOUR_RANGE_API_KEY", HandleRange);
            trusim.Start();
            range.Start();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) continue;
                JObject m = ParseMessage(line);
                if (m == null)
                {
                    Print("e6connect: not JSON with a Type, skipped: " + line);
                    continue;
                }
                string text = ToWire(line, m);
                string type = (string)m["Type"];
                if (type == "SimCommand" || type == "ACK" || type == "Warning")
                {
                    if (type == "SimCommand" && (string)m["SubType"] == "EnvironmentDataModified")
                        lastEnvironment = text;
                    trusim.SendToCurrent(text);
                }
                else
                    range.SendToCurrent(text);
            }
            // End of standard input does not stop the stand-in; it serves until killed or shut down.
            Thread.Sleep(Timeout.Infinite);
        }

        public static void Print(string line)
        {
            lock (printLock)
            {
                Console.Out.WriteLine(line);
                Console.Out.Flush();
            }
        }

        /// <summary>
        /// A JSON object with a string Type, or null.
        /// </summary>
        public static JObject ParseMessage(string text)
        {
            try
            {
                using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
                {
                    JObject m = JObject.Load(reader);
                    if (reader.Read()) return null;
                    return m["Type"] is JValue t && t.Type == JTokenType.String ? m : null;
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// The typed line as it is, unless it holds non-ASCII characters, which are escaped.
        /// </summary>
        static string ToWire(string line, JObject m)
        {
            foreach (char c in line)
            {
                if (c > 127)
                    return JsonConvert.SerializeObject(m, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii });
            }
            return line;
        }

        static void HandleTruSim(Client client, string type, JObject m)
        {
            // The ACK SubType must be a name of the library's ACKCommands enum.
            string ack = null;
            switch (type)
            {
                case "SetConfigData":
                case "SetBallData":
                case "SetClubData":
                case "SendShot":
                case "UpdateShotData":
                    ack = type;
                    break;
                case "SetBallTrajectoryData":
                    ack = "SetBallTrajectory";
                    break;
                case "GetEnvironmentData":
                    string environment = lastEnvironment;
                    if (environment == null)
                        Print("e6connect: no EnvironmentDataModified typed yet, GetEnvironmentData not answered");
                    else
                        client.Send(environment);
                    break;
            }
            if (ack != null)
                client.Send(new JObject { ["Type"] = "ACK", ["SubType"] = ack, ["Details"] = "Success." }.ToString(Formatting.None));
        }

        static void HandleRange(Client client, string type, JObject m)
        {
            string name = (string)m["Name"];
            if (type == "Request" && name == "AddUser")
            {
                AddUser(client, m);
                return;
            }
            if (type != "Function") return;
            switch (name)
            {
                case "RemovePlayerFromRoster":
                case "DeletePlayer":
                    RemovePlayer(client, (string)m["PlayerID"]);
                    break;
                case "LockSimulator":
                    SendReturn(client, name);
                    Send(client, "Callback", "SimulatorLocked", new JObject { ["Locked"] = true });
                    break;
                case "ResetSimulator":
                    SendReturn(client, name);
                    break;
                case "LoadCourse":
                    Send(client, "Callback", "CourseSelected", new JObject { ["CourseName"] = m["CourseName"]?.DeepClone() });
                    break;
                case "ShutdownSimulator":
                    Print("e6connect: shutting down");
                    trusim.CloseCurrent();
                    range.CloseCurrent();
                    Environment.Exit(0);
                    break;
            }
        }

        static void AddUser(Client client, JObject m)
        {
            string userId = (string)m["user_id"];
            JObject data = m["Data"] as JObject;
            RosterEntry entry;
            int index;
            lock (roster)
            {
                index = roster.FindIndex(e => e.PlayerID == userId);
                if (index < 0)
                {
                    roster.Add(new RosterEntry { PlayerID = userId });
                    index = roster.Count - 1;
                }
                entry = roster[index];
                entry.DisplayName = (string)data?["displayName"] ?? "";
                entry.Handed = string.Equals((string)data?["handedness"], "left", StringComparison.OrdinalIgnoreCase) ? "Left" : "Right";
                entry.Handicap = data?["handicap"]?.DeepClone() ?? 0;
            }
            client.Send(new JObject
            {
                ["Type"] = "Response",
                ["Name"] = "AddUser",
                ["Success"] = true,
                ["user_id"] = userId,
                ["Data"] = new JObject { ["Note"] = "", ["profileIndex"] = index, ["rosterIndex"] = index },
            }.ToString(Formatting.None));
            Send(client, "Callback", "PlayerAddedToRoster", new JObject
            {
                ["PlayerID"] = userId,
                ["DisplayName"] = entry.DisplayName,
                ["Handed"] = entry.Handed,
                ["Handicap"] = entry.Handicap.DeepClone(),
                ["IsGuest"] = false,
                ["PlayerColor"] = "",
                ["RosterIndex"] = index,
                ["SkillLevel"] = 0,
            });
        }

        static void RemovePlayer(Client client, string playerId)
        {
            RosterEntry entry;
            int index;
            lock (roster)
            {
                index = roster.FindIndex(e => e.PlayerID == playerId);
                if (index < 0)
                {
                    Print("e6connect: player " + playerId + " is not on the roster");
                    return;
                }
                entry = roster[index];
                roster.RemoveAt(index);
            }
            Send(client, "Callback", "PlayerRemovedFromRoster", new JObject
            {
                ["DisplayName"] = entry.DisplayName,
                ["IsGuest"] = false,
                ["PlayerID"] = entry.PlayerID,
                ["RosterIndex"] = index,
            });
        }

        static void SendReturn(Client client, string name)
        {
            client.Send(new JObject { ["Type"] = "Return", ["Name"] = name, ["Success"] = true, ["ErrorMessage"] = "" }.ToString(Formatting.None));
        }

        static void Send(Client client, string type, string name, JObject parameters)
        {
            client.Send(new JObject { ["Type"] = type, ["Name"] = name, ["Params"] = parameters }.ToString(Formatting.None));
        }
    }
}
