using System;
using System.Linq;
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
        protected readonly StandIn E6;
        protected readonly Host Host;

        protected WithE6()
        {
            Web.Ensure();
            E6 = StandIn.E6();
            Host = new Host();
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
            E6.Send("{\"Type\":\"Ping\"}");
            E6.Send("{\"Type\":\"SimCommand\",\"SubType\":\"Ping\"}");
            E6.WaitFor("range> {\"Type\": \"Pong\"}");
            E6.WaitFor("trusim> {\"Type\": \"Pong\"}");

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
            Assert.Contains(E6.Lines("range> "), l => l.Contains("\"user_id\":\"" + ann.E6Guid + "\"") && l.Contains("\"displayName\":\"Ann\""));

            Assert.True(Host.Players.Remove(ann));
            E6.WaitFor("{\"PlayerID\":\"" + ann.E6Guid + "\",\"Name\":\"DeletePlayer\"");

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
                next.WaitFor("\"Name\":\"AddUser\"", 2);
                Thread.Sleep(3500);
                Assert.Equal(2, next.Lines("range> ").Count(l => l.Contains("\"Name\":\"AddUser\"")));
            }
        }

        [Fact]
        public void SimulatorCommandsAndCourseReload()
        {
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
            Assert.False(Host.DataManager.ReloadCourse());

            Host.DataManager.ShutdownSimulator();
            for (int i = 0; i < 100 && !E6.Exited; i++) Thread.Sleep(50);
            Assert.True(E6.Exited);
        }

        [Fact]
        public void GameInProgressFollowsGameStartAndMenusPastUnknownMessages()
        {
            E6.Send("{\"Type\":\"Callback\",\"Name\":\"NoSuchCallback\"}");
            E6.Send("{\"Type\":\"Oops\"}");
            E6.Send(Game.CourseSelected);
            E6.Send(Game.Started());
            for (int i = 0; i < 100 && !Host.DataManager.GameInProgress; i++) Thread.Sleep(50);
            E6.Send(Game.Menus);
            for (int i = 0; i < 100 && Host.DataManager.GameInProgress; i++) Thread.Sleep(50);
            lock (Host.GameInProgressChanges) Assert.Equal(new[] { true, false }, Host.GameInProgressChanges);
        }
    }
}
