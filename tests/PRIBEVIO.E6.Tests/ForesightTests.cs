/*
 * Tests how the host follows a game E6 reports and uploads it to Foresight through Web, by parsing
 * back the JSON bodies Web logged as POST lines for each API path. StartRound adds the same two
 * players once per test, sends the course, start, environment and round, and waits for two session
 * starts. Play sends one shot and waits for one more club upload, with a running count in uploads
 * so that each wait targets the next upload. The remaining tests drive GameState directly, force
 * Foresight calls to fail, and check how StartSession and EndSession handle session ids.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PRIBEVIO.E6.Foresight;
using PRIBEVIO.E6.Foresight.ServerCalls;
using PRIBEVIO.E6.Players;
using Xunit;
using static PRIBEVIO.E6.RangeAPI.MessagesFromE6.Callbacks;
using static PRIBEVIO.E6.RangeAPI.MessagesFromE6.Notifications;
using Messages = PRIBEVIO.E6.Foresight.MessagesToForesight;

namespace PRIBEVIO.E6.Tests
{
    /// <summary>
    /// The game E6 reports, followed and uploaded to the Foresight stand-in.
    /// </summary>
    public class ForesightTests : WithE6
    {
        private Player ann, bo;
        private int uploads;

        /// <summary>
        /// Web is stopped and started again, so each test works against a freshly started Web
        /// process.
        /// </summary>
        public ForesightTests()
        {
            Web.Stop();
            Web.Ensure();
        }

        private StandIn WebStandIn => Web.Ensure();

        /// <summary>
        /// Lines logged under "POST path " are parsed as JSON request bodies, in the order they
        /// were logged.
        /// </summary>
        private JObject[] Received(string path) =>
            WebStandIn.Lines("POST " + path + " ").Select(JObject.Parse).ToArray();

        private void StartRound(string round)
        {
            // ??= adds Ann and Bo only on the first call, so a later round reuses the same
            // players.
            ann ??= Host.AddFull(Web.NewFullAccount(), "Ann");
            bo ??= Host.AddFull(Web.NewFullAccount(), "Bo");
            Send(Game.CourseSelected, Game.Started(ann.E6Guid, bo.E6Guid), Game.Environment(), Game.Round(round));
            // The round's sessions are opened, and their answers read, before E6 sets up a shot.
            WebStandIn.WaitFor("POST /api/session/play/start ", 2);
            Thread.Sleep(500);
        }

        private void Play(Player player, string round, double distance, int holeIndex = 0, bool endedInHole = false, double segmentScore = 0, bool truSimLast = false)
        {
            Send(Game.Setup(player.E6Guid));
            var finished = Game.Finished(player.E6Guid, round, distance, holeIndex, endedInHole, segmentScore);
            // E6's TruSim report of the shot may come after the shot's finalize on the Range socket.
            Send(truSimLast ? finished.Where((_, i) => i != 1).Append(finished[1]).ToArray() : finished);
            // ++uploads makes each wait look for one more club upload than the last, e.g. the
            // third Play waits for the third one.
            WebStandIn.WaitFor("POST /api/shot/club ", ++uploads);
        }

        [Fact]
        public void ShotsAndSessionsAreUploaded()
        {
            StartRound("r1");
            Play(ann, "r1", 250);
            Play(bo, "r1", 200, endedInHole: true, segmentScore: -2);
            Play(ann, "r1", 10, endedInHole: true, segmentScore: 0, truSimLast: true);
            Play(ann, "r1", 300, holeIndex: 1, endedInHole: true, segmentScore: -1);
            Play(bo, "r1", 220, holeIndex: 1, endedInHole: true, segmentScore: 1);
            E6.Send(Game.Menus);
            WebStandIn.WaitFor("POST /api/session/play/end ", 2);

            var shots = Received("/api/shot/play");
            var clubs = Received("/api/shot/club");
            var ends = Received("/api/session/play/end");
            // Each player's session id is taken from their first shot: shot 0 is Ann's, shot 1 is
            // Bo's.
            string annSession = (string)shots[0]["SessionID"], boSession = (string)shots[1]["SessionID"];
            // ShotNumber counts per session (Ann 1, 2, 3; Bo 1, 2) and HoleNumber is holeIndex
            // plus 1.
            Assert.Equal(new[] { (annSession, 1, 1), (boSession, 1, 1), (annSession, 2, 1), (annSession, 3, 2), (boSession, 2, 2) },
                shots.Select(s => ((string)s["SessionID"], (int)s["ShotNumber"], (int)s["HoleNumber"])));
            Assert.All(clubs, c => Assert.Equal("Driver", (string)c["ClubType"]));
            Assert.Equal(5, clubs.Select(c => (string)c["ShotID"]).Distinct().Count());

            var annEnd = ends.Single(e => (string)e["SessionID"] == annSession);
            // Ann's shots 250 + 10 + 300 give 560 over 3 shots, the longest being 300 on holeIndex
            // 1, reported as hole 2; her segment scores 0 and -1 count as one par and one birdie.
            Assert.Equal((3, 560.0, 300.0, 2), ((int)annEnd["TotalShots"], (double)annEnd["TotalDistance_M"], (double)annEnd["LongestDrive_M"], (int)annEnd["LongestDriveHole"]));
            Assert.Equal((1, 1), ((int)annEnd["Pars"], (int)annEnd["Birdies"]));
            var boEnd = ends.Single(e => (string)e["SessionID"] == boSession);
            // Bo's 200 and 220 average 210, and his scores -2 and +1 count as one eagle and one
            // bogey.
            Assert.Equal((2, 210.0, 1, 1), ((int)boEnd["TotalShots"], (double)boEnd["DriveAvg_M"], (int)boEnd["Eagles"], (int)boEnd["Bogeys"]));
        }

        [Fact]
        public void ANewRoundEndsTheSessionsOfTheLast()
        {
            StartRound("r1");
            Play(ann, "r1", 250);
            // A new round starts two more sessions (4 starts in all) and ends the r1 ones, so
            // Ann's next shot is number 1 in a different session.
            E6.Send(Game.Round("r2"));
            WebStandIn.WaitFor("POST /api/session/play/start ", 4);
            Play(ann, "r2", 240);

            var shots = Received("/api/shot/play");
            string first = (string)shots[0]["SessionID"];
            Assert.Contains(Received("/api/session/play/end"), e => (string)e["SessionID"] == first && (int)e["TotalShots"] == 1);
            Assert.NotEqual(first, (string)shots[1]["SessionID"]);
            Assert.Equal(1, (int)shots[1]["ShotNumber"]);
        }

        [Fact]
        public void ARoundFinalizedAfterTheGameWasLeftRemovesThatGame()
        {
            // GameState is driven directly: a game is built up to a round, MainMenu moves it into
            // EndedGames, and finalizing that round afterwards removes it from there.
            var state = new GameState(Host.Players, null);
            state.NewGame(JsonConvert.DeserializeObject<CourseSelected>(Game.CourseSelected));
            state.CurrentGame.Game = JsonConvert.DeserializeObject<GameStarted>(Game.Started());
            state.CurrentGame.TruSimEnvironment = new TruSimAPI.MessagesFromE6.DetailsSimCommand.EnvironmentData();
            state.CurrentGame.Round = JsonConvert.DeserializeObject<ReportRound>(Game.Round("r1"));
            state.MainMenu();
            Assert.Single(state.EndedGames);
            state.FinalizeRound(JsonConvert.DeserializeObject<ReportRoundUpdate>(Game.RoundFinalized("r1")));
            Assert.Empty(state.EndedGames);
        }

        [Fact]
        public void UnreachableForesightIsReportedAndRetriedInAFreshSession()
        {
            StartRound("r1");
            Web.Stop();
            // Web is stopped after the sessions opened, so the shot upload fails; BeforeRetry
            // starts Web again just before the retry, and Retries is polled for up to 10 s.
            Host.BeforeRetry = () => Web.Ensure();
            Send(Game.Setup(ann.E6Guid));
            Send(Game.Finished(ann.E6Guid, "r1", 250));
            for (int i = 0; i < 200 && Host.Retries.Count == 0; i++) Thread.Sleep(50);

            lock (Host.Retries) Assert.Equal(new[] { true }, Host.Retries);
            Assert.Single(Received("/api/session/play/start"));
            // The restarted Web logs exactly one session start, and the shot and the session end
            // carry the same id, so the retry ran in a new session.
            Assert.Equal((string)Received("/api/session/play/end").Single()["SessionID"], (string)Received("/api/shot/play").Single()["SessionID"]);
        }

        /// <summary>
        /// Subclass that makes the protected ParseResponse callable with a chosen header set.
        /// </summary>
        private class StartProbe : StartSession
        {
            public StartProbe() : base("token", new Messages.StartSession()) { }
            public string Parse(WebHeaderCollection headers) => ParseResponse("{}", headers);
        }

        [Fact]
        public void CallsSwapTheirSessionAndTellRefusalsFromConnectionFailures()
        {
            string session = new StartSession("token", new Messages.StartSession()).Try();
            var end = new EndSession("token", "old-session", JsonConvert.SerializeObject(new Messages.EndSession("old-session")));
            // The body written for "old-session" must not contain that id; Try then returns null,
            // while Run with the session just started returns true.
            Assert.DoesNotContain("old-session", end.WriteToRequestStream);
            Assert.Null(end.Try());
            Assert.True(end.Run(out _, session));

            // A response carrying the fs-SessionId header yields its value; without that header
            // ParseResponse throws a plain Exception.
            Assert.Equal("id", new StartProbe().Parse(new WebHeaderCollection { { "fs-SessionId", "id" } }));
            Assert.Throws<Exception>(() => new StartProbe().Parse(new WebHeaderCollection { { "Other", "id" } }));

            // With the shared flag set, Try throws ConnectionFailedException whose Retry returns
            // false; the finally clears the flag so later tests are not affected.
            Config.Shared.ForceAllForesightCallsToFail = true;
            try
            {
                var failure = Assert.Throws<ConnectionFailedException>(() => new StartSession("token", new Messages.StartSession()).Try());
                Assert.False(failure.Retry());
            }
            finally
            {
                Config.Shared.ForceAllForesightCallsToFail = false;
            }
        }
    }
}
