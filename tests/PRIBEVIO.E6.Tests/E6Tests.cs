/*
 * Tests a Host against an E6 process started through StandIn, and the low-level E6 connection
 * against sockets the test opens itself. WithE6 gives each test a fresh StandIn and Host, waits
 * for the connection handshake to show in the logs, and disposes both afterwards, Host first.
 * E6Tests drive the host by sending JSON lines through the StandIn, then check the lines it logged
 * under the "range> " and "trusim> " prefixes or counters kept on Host. ConnectionTests read
 * null-terminated messages straight from a TcpListener on port 2484 or on a port the system picks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PRIBEVIO.E6.Players;
using Xunit;

namespace PRIBEVIO.E6.Tests
{
    /// <summary>
    /// A host's DataManager against the E6 stand-in started as a process.
    /// </summary>
    public abstract class WithE6 : IDisposable
    {
        /// <summary>
        /// xUnit builds a new test class instance for each test, so every test gets its own StandIn
        /// and Host and no state carries over between tests.
        /// </summary>
        protected readonly StandIn E6;
        protected readonly Host Host;

        protected WithE6()
        {
            // Web is made sure to be running before E6 and the Host are started.
            Web.Ensure();
            E6 = StandIn.E6();
            Host = new Host();
            // xUnit does not dispose an instance whose constructor threw, so Dispose is called
            // here before rethrowing; otherwise the started process and Host would be left
            // running.
            try
            {
                WaitConnected(E6);
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// A connection counts as ready once the challenge line appears on the range log and
        /// SetConfigData has been seen with a count of 2; the 300 ms pause gives the host time
        /// before a test starts sending.
        /// </summary>
        protected static void WaitConnected(StandIn e6)
        {
            e6.WaitFor("range> {\"Type\":\"Challenge\"");
            e6.WaitFor("\"Type\":\"SetConfigData\"", 2);
            Thread.Sleep(300);
        }

        /// <summary>
        /// Sends E6's lines a moment apart, as E6 would: they go over two sockets, and the library
        /// needs a shot set up before its TruSim report.
        /// </summary>
        protected void Send(params string[] lines)
        {
            foreach (var line in lines)
            {
                E6.Send(line);
                Thread.Sleep(150);
            }
        }

        /// <summary>
        /// The finally makes sure the E6 process is stopped even when Host.Dispose throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Host.Dispose();
            }
            finally
            {
                E6.Dispose();
            }
        }
    }

    public class E6Tests : WithE6
    {
        [Fact]
        public void ConnectsAnswersPingsAndReconnectsToANewE6()
        {
            // Messages that fail to parse are skipped; the pings after them are still answered.
            E6.Send("{\"Type\":\"Handshake\"}");
            E6.Send("{\"Type\":\"SimCommand\"}");
            E6.Send("{\"Type\":\"Ping\"}");
            E6.Send("{\"Type\":\"SimCommand\",\"SubType\":\"Ping\"}");
            // One Pong is expected under each prefix, one for the plain Ping and one for the
            // SimCommand whose SubType is Ping.
            E6.WaitFor("range> {\"Type\": \"Pong\"}");
            E6.WaitFor("trusim> {\"Type\": \"Pong\"}");

            // next is started before the current E6 is disposed, so the host has somewhere to
            // reconnect; E6Closed must still be 0 after that reconnect and rise only once next is
            // closed as well, polled for up to 5 s (100 × 50 ms).
            using (var next = StandIn.E6Waiting())
            {
                E6.Dispose();
                WaitConnected(next);
                Assert.Equal(0, Host.E6Closed);
                next.Dispose();
            }
            for (int i = 0; i < 100 && Host.E6Closed == 0; i++) Thread.Sleep(50);
            Assert.True(Host.E6Closed > 0);
        }

        [Fact]
        public void RosterFollowsThePlayerList()
        {
            var ann = Host.AddFull(Web.NewFullAccount(), "Ann");
            E6.WaitFor("\"Name\":\"AddUser\"");
            // The AddUser line must carry both the player's E6Guid and the display name it was
            // added with.
            Assert.Contains(E6.Lines("range> "), l => l.Contains("\"user_id\":\"" + ann.E6Guid + "\"") && l.Contains("\"displayName\":\"Ann\""));

            Assert.True(Host.Players.Remove(ann));
            E6.WaitFor("{\"PlayerID\":\"" + ann.E6Guid + "\",\"Name\":\"DeletePlayer\"");

            // auto-1 is a player E6 reports on its own, one the host's list does not hold, so the
            // host answers with RemovePlayerFromRoster for it.
            E6.Send("{\"Type\":\"Callback\",\"Name\":\"PlayerAddedToRoster\",\"Params\":{\"PlayerID\":\"auto-1\",\"Handed\":\"Right\"}}");
            E6.WaitFor("{\"PlayerID\":\"auto-1\",\"Name\":\"RemovePlayerFromRoster\"");
        }

        [Fact]
        public void PlayersKnownAtConnectAreSentUntilConfirmed()
        {
            Host.AddFull(Web.NewFullAccount(), "Ann");
            Host.AddFull(Web.NewFullAccount(), "Bo");
            using (var next = StandIn.E6Waiting())
            {
                E6.Dispose();
                WaitConnected(next);
                // Both players exist before the new E6 connects, so both AddUser lines follow the
                // connect; the 3.5 s wait then checks that exactly two were sent and no further
                // ones appear.
                next.WaitFor("\"Name\":\"AddUser\"", 2);
                Thread.Sleep(3500);
                Assert.Equal(2, next.Lines("range> ").Count(l => l.Contains("\"Name\":\"AddUser\"")));
            }
        }

        [Fact]
        public void SimulatorCommandsAndCourseReload()
        {
            // ReloadCourse returns false while no course has been selected; after CourseSelected
            // it returns true and sends LoadCourse for Pebble.
            Assert.False(Host.DataManager.ReloadCourse());
            Host.DataManager.LockSimulator();
            Host.DataManager.ResetSimulator();
            E6.WaitFor("range> {\"Name\":\"LockSimulator\",\"Type\":\"Function\"}");
            E6.WaitFor("range> {\"ClearPlayerRoster\":false,\"Name\":\"ResetSimulator\"");

            E6.Send(Game.CourseSelected);
            Thread.Sleep(300);
            Assert.True(Host.DataManager.ReloadCourse());
            E6.WaitFor("{\"CourseName\":\"Pebble\",\"Name\":\"LoadCourse\"");

            // The course E6 loads again is selected anew before the menus.
            Thread.Sleep(300);
            E6.Send(Game.Menus);
            Thread.Sleep(300);
            // After the menus no course is current any more, so ReloadCourse returns false again.
            Assert.False(Host.DataManager.ReloadCourse());

            Host.DataManager.ShutdownSimulator();
            // ShutdownSimulator is checked by waiting up to 5 s for the E6 process to exit.
            for (int i = 0; i < 100 && !E6.Exited; i++) Thread.Sleep(50);
            Assert.True(E6.Exited);
        }

        [Fact]
        public void GameInProgressFollowsGameStartAndMenusPastUnknownMessages()
        {
            // The unknown callback and the unknown type are sent first, to show they do not stop
            // the messages after them from being handled.
            E6.Send("{\"Type\":\"Callback\",\"Name\":\"NoSuchCallback\"}");
            E6.Send("{\"Type\":\"Oops\"}");
            E6.Send(Game.CourseSelected);
            E6.Send(Game.Started());
            for (int i = 0; i < 100 && !Host.DataManager.GameInProgress; i++) Thread.Sleep(50);
            E6.Send(Game.Menus);
            for (int i = 0; i < 100 && Host.DataManager.GameInProgress; i++) Thread.Sleep(50);
            // The list must hold exactly true then false, so the game start and the menus each
            // changed the flag once; it is locked while compared.
            lock (Host.GameInProgressChanges) Assert.Equal(new[] { true, false }, Host.GameInProgressChanges);
        }
    }

    /// <summary>
    /// The connection to E6 against the test's own end of the socket.
    /// </summary>
    public class ConnectionTests
    {
        /// <summary>
        /// Reads one byte at a time until a zero byte arrives or Receive returns anything but 1 (0
        /// when the peer closes), turning each byte into a char, which fits the single-byte ASCII
        /// messages used here.
        /// </summary>
        private static string Read(Socket socket)
        {
            var message = new StringBuilder();
            var one = new byte[1];
            while (socket.Receive(one) == 1 && one[0] != 0) message.Append((char)one[0]);
            return message.ToString();
        }

        [Fact]
        public void ARefusedHandshakeIsTriedAgainOnANewConnection()
        {
            // The refused connections stay open on the test's side.
            var range = new TcpListener(IPAddress.Loopback, 2484);
            var connections = new List<Socket>();
            range.Start();
            try
            {
                using var e6 = StandIn.E6WithoutRange();
                using var host = new Host();
                // Each of the two rounds accepts a connection within 5 s, expects a Handshake,
                // replies with challenge "c", expects the Challenge answer and then refuses it;
                // the second accept succeeds only if the host opened a new connection after the
                // refusal.
                for (int attempt = 0; attempt < 2; attempt++)
                {
                    var accepted = range.AcceptSocketAsync();
                    Assert.True(accepted.Wait(5000), "no connection " + attempt);
                    var socket = accepted.Result;
                    connections.Add(socket);
                    Assert.Contains("Handshake", Read(socket));
                    socket.Send(Encoding.ASCII.GetBytes("{\"Type\":\"Handshake\",\"Challenge\":\"c\"}\0"));
                    Assert.Contains("Challenge", Read(socket));
                    socket.Send(Encoding.ASCII.GetBytes("{\"Type\":\"Authentication\",\"Success\":false}\0"));
                }
            }
            finally
            {
                connections.ForEach(c => c.Dispose());
                range.Stop();
            }
        }

        [Fact]
        public void ASocketIsReusedWhileLiveAndMadeAnewOnceThePeerHasClosed()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var at = (IPEndPoint)listener.LocalEndpoint;
            var socket = new Net.Socket();
            try
            {
                // Connect can succeed before AcceptSocket, because the listener completes incoming
                // connections into its backlog.
                Assert.True(socket.Connect(at, out _));
                using (var peer = listener.AcceptSocket())
                {
                    // Connecting again while the peer is live keeps the same socket, shown by the
                    // sent byte arriving at the accepted peer.
                    Assert.True(socket.Connect(at, out string error), error);
                    Assert.True(socket.Send(new byte[] { 7 }, out _));
                    Assert.Equal(1, peer.Receive(new byte[1]));
                }
                // Once the peer is disposed, Receive returns 0 (end of stream); the Connect after
                // that makes a new connection, which shows as pending on the listener.
                Assert.Equal(0, socket.Receive(new byte[8], 0, 8, out _));
                Assert.True(socket.Connect(at, out string again), again);
                Assert.True(listener.Pending());
            }
            finally
            {
                socket.Dispose();
                listener.Stop();
            }
        }
    }
}
