using PRIBEVIO.E6.Foresight.MessagesToForesight;
using PRIBEVIO.E6.Players;
using static PRIBEVIO.E6.RangeAPI.MessagesFromE6.Callbacks;
using static PRIBEVIO.E6.RangeAPI.MessagesFromE6.Notifications;
using static PRIBEVIO.E6.TruSimAPI.MessagesFromE6.DetailsSimCommand;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SetupForShot = PRIBEVIO.E6.RangeAPI.MessagesFromE6.Callbacks.SetupForShot;
using ShotUploadServerCall = PRIBEVIO.E6.Foresight.ServerCalls.ShotUpload;
using ClubUploadServerCall = PRIBEVIO.E6.Foresight.ServerCalls.ClubUpload;
namespace PRIBEVIO.E6
{
	/// <summary>
	/// Tracks the current game, ended games awaiting their round finalize, and per-player shots;
	/// each shot is uploaded once its TruSim data and finalize report have both arrived.
	/// </summary>
	internal class GameState : IDisposable
	{
		public bool SimulatorLocked = false;
		public volatile bool ArmedForShot = false;

		private volatile bool gameInProgress = false;

		private readonly Action<bool> GameInProgressChanged;
		private readonly IPlayerDataSource playerDataSource;

		public GameState(IPlayerDataSource playerDataSource, Action<bool> gameInProgressChanged)
		{
			this.playerDataSource = playerDataSource;
			GameInProgressChanged = gameInProgressChanged;
		}

		public void Dispose()
		{
			TerminateAllSessions();
		}

		public bool GameInProgress
		{
			get
			{
				return gameInProgress;
			}
			set
			{
				gameInProgress = value;
				GameInProgressChanged?.Invoke(gameInProgress);
			}
		}
		/// <summary>
		/// Holds shots not yet uploaded; ShotComplete removes each one, and a new game round or the
		/// main menu clears the list.
		/// </summary>
		private readonly List<CurrentShotDetails> currentShots = new List<CurrentShotDetails>();
		private readonly List<CurrentGameDetails> endedGames = new List<CurrentGameDetails>();
		private readonly object shotsLock = new object();
		public IReadOnlyList<CurrentGameDetails> EndedGames { get { return endedGames; } }
		public CurrentGameDetails CurrentGame { get; private set; }

		private readonly object gamesLock = new object();

		/// <summary>
		/// A game is archived only if it got a GameStarted, so a course that was selected but never
		/// started is dropped when replaced.
		/// </summary>
		public void NewGame(CourseSelected course)
		{
			lock (gamesLock)
			{
				if (CurrentGame != null && CurrentGame.Game != null)
					endedGames.Add(CurrentGame);
				CurrentGame = new CurrentGameDetails(RoundStarting, course);
			}
		}

		public class CurrentGameDetails
		{
			private readonly Action onNewRoundStarting;

			/// <summary>
			/// The Round setter waits for the TruSim environment, but Game and TruSimEnvironment
			/// are set without waiting, so they may arrive in any order before the round.
			/// </summary>
			private ReportRound _Round = null;
			private GameStarted _Game = null;
			private EnvironmentData _TruSimEnvironment = null;

			public readonly CourseSelected Course;

			public CurrentGameDetails(Action onNewRoundStarting, CourseSelected course)
			{
				this.onNewRoundStarting = onNewRoundStarting;
				this.Course = course;
			}

			private readonly object locker = new object();

			public GameStarted Game
			{
				get
				{
					return _Game;
				}
				// Game must be set before Round; the assertions require no round yet and a course
				// name that matches the selected course.
				set
				{
					lock (locker)
					{
						_Game = value;
                        AssertRT.IsNotNull(Course);
                        AssertRT.IsNull(_Round);
                        AssertRT.AreEqual(Course.Params.CourseName, _Game.Params.CourseName);
					}
				}
			}

			public ReportRound Round
			{
				get
				{
					return _Round;
				}
				set
				{
					// Clearing the round skips the wait and the lock and does not trigger
					// onNewRoundStarting.
					if (value == null)
					{
						_Round = value;
						return;
					}

					// wait for the truSim environment before setting the round (if null)
					// ack. We have to do this because E6 does not send these in any useful order.
					while (_TruSimEnvironment == null)
						Thread.Sleep(0);

					// The round-starting callback runs inside this lock and itself takes the
					// GameState shots lock and the player lock.
					lock (locker)
					{
						_Round = value;
                        AssertRT.IsNotNull(Course);
                        AssertRT.IsNotNull(_Game);
                        AssertRT.AreEqual(Course.Params.CourseName, _Game.Params.CourseName);
						onNewRoundStarting.Invoke();
					}
				}
			}

			public EnvironmentData TruSimEnvironment
			{
				get
				{
					return _TruSimEnvironment;
				}
				set
				{
					lock (locker)
						_TruSimEnvironment = value;
				}
			}
		}

		/// <summary>
		/// One shot for one player; fields fill in from separate messages, and setting Finalize
		/// fires the completion callback that uploads the shot.
		/// </summary>
		public class CurrentShotDetails
		{
			public readonly string PlayerID;

			private readonly CurrentGameDetails currentGame;
			private readonly Action<CurrentShotDetails> onComplete;

			private ShotStarted _Started = null;
			private ReportShot _Report = null;
			private ShotCompleted _Completed = null;
			private Shot _TruSimShot = null;
			private ReportShotUpdate _Finalize = null;

			public readonly SetupForShot Setup = null;

			private readonly object locker = new object();

			public CurrentShotDetails(SetupForShot setup, Action<CurrentShotDetails> onComplete, CurrentGameDetails currentGame)
			{
				this.PlayerID = setup.Params.PlayerID;
				this.Setup = setup;
				this.onComplete = onComplete;
				this.currentGame = currentGame;
			}

			public ShotStarted Started
			{
				get
				{
					return _Started;
				}
				set
				{
					lock (locker)
					{
						_Started = value;
						AssertRT.AreEqual(PlayerID, _Started.Params.PlayerID);
					}
				}
			}

			public ReportShot Report
			{
				get
				{
					return _Report;
				}
				set
				{
					lock (locker)
					{
						_Report = value;
						AssertRT.AreEqual(PlayerID, _Report.player_id);
					}
				}
			}

			public ShotCompleted Completed
			{
				get
				{
					return _Completed;
				}
				set
				{
					lock (locker)
					{
						_Completed = value;
						AssertRT.AreEqual(PlayerID, _Completed.Params.PlayerID);
					}
				}
			}

			public ReportShotUpdate Finalize
			{
				get { return _Finalize; }
				// The spin wait is outside this lock and the caller's shots lock, so that
				// SetTruSimShot, which needs both, can still land; if the TruSim shot never arrives
				// this setter never returns.
				set
				{
					// wait for all data (technically, we have to shots, one from TruSim, one wrt Foresight, and one's getting destroyed,
					// but we only need to wait for the TruSim data)
					while (_TruSimShot == null)
						Thread.Sleep(100);

					lock (locker)
					{
						_Finalize = value;
						AssertRT.AreEqual(PlayerID, _Finalize.player_id);
						// Invoked under this lock; ShotComplete takes shotsLock itself.
						onComplete.Invoke(this);
					}
				}
			}

			public Shot TruSimShot
			{
				get
				{
					return _TruSimShot;
				}
				set
				{
					lock (locker)
						_TruSimShot = value;
				}
			}

			// in the game id scheme, this is just the hole number
			public int HoleNumber
			{
				get
				{
					lock (locker)
						return currentGame.Round.Data.holeSet[Report.Data.courseHoleIndex];
				}
			}
		}

		/// <summary>
		/// Throws if no shot is in progress, because ShotInProgress returns null then.
		/// </summary>
		public void SetTruSimShot(Shot truSimShot)
		{
			lock (shotsLock)
				ShotInProgress.TruSimShot = truSimShot;
		}

		internal class ForesightSession
		{
			public readonly string FSXLoggedInToken;
			public readonly string FSXSessionToken;
			public readonly string E6Guid;

			public readonly EndSession Data;

			public int ShotNumber;

			public ForesightSession(string foresightUserToken, string foresightSessionToken, string e6guid)
			{
				FSXLoggedInToken = foresightUserToken;
				FSXSessionToken = foresightSessionToken;
				E6Guid = e6guid;

				Data = new EndSession(FSXSessionToken);
			}
		}

		public CurrentShotDetails[] CurrentShots(string playerID)
		{
			lock (shotsLock)
			{
				List<CurrentShotDetails> results = new List<CurrentShotDetails>();
				foreach (CurrentShotDetails currentShot in currentShots)
				{
					if (currentShot.PlayerID == playerID)
					{
						results.Add(currentShot);
					}
				}

				return results.ToArray();
			}
		}

		/// <summary>
		/// Any earlier unfinished shot for the same player is dropped, so each player has at most
		/// one shot waiting for data.
		/// </summary>
		public CurrentShotDetails NewShot(SetupForShot setup)
		{
			lock (shotsLock)
			{
				CurrentShotDetails result = new CurrentShotDetails(setup, ShotComplete, CurrentGame);
				foreach (CurrentShotDetails obsolete in currentShots.Where(x => x.PlayerID == setup.Params.PlayerID && (x.Completed == null || x.TruSimShot == null)).ToList())
					currentShots.Remove(obsolete);
				currentShots.Add(result);
				return result;
			}
		}

		/// <summary>
		/// Runs under shotsLock, so the HTTP upload calls below block every other shot operation
		/// until they return.
		/// </summary>
		private void ShotComplete(CurrentShotDetails shot)
		{
			lock (shotsLock)
			{
				currentShots.Remove(shot);

				var player = playerDataSource.GetE6Player(shot.Completed.Params.PlayerID);

				// A player who joined after the round started gets a session opened lazily here.
				if (!player.Session.IsInForesightGameSession)
				{
					player.Session.StartForesightGameSession(CurrentGame);
				}

				player.Session.Data.AddShot(shot.HoleNumber, shot.TruSimShot.Details.TotalDistance);
				// A shot that ended in the hole counts the hole's score against par.
				if (shot.Report.Data.endedInHole)
					player.Session.Data.AddHoleScore(shot.Report.Data.segmentScore);

				// ShotNumber is incremented only after both uploads, so an exception keeps the
				// same number for the next shot.
				ShotUpload shotUpload = new ShotUpload(player.Session.Data.SessionID, player.Session.ShotNumber, shot);

				// The club upload refers to the shot id returned here, so it must come second.
				var fsxShotId = ShotUpload(player.Session.FSXLoggedInToken, shotUpload);
				ClubUpload clubUpload = new ClubUpload(player.Session.Data.SessionID, fsxShotId, shot);

				// Don't care about the results of ClubUpload
				AssertRT.IsFalse(string.IsNullOrWhiteSpace(ClubUpload(player.Session.FSXLoggedInToken, clubUpload)));

				player.Session.ShotNumber++;
			}
		}

		/// <summary>
		/// Make a shot upload call and return a shot id
		/// </summary>
		private string ShotUpload(string fsAuthToken, ShotUpload shotUpload)
		{
			ShotUploadServerCall serverCall = new ShotUploadServerCall(fsAuthToken, shotUpload.SessionID, shotUpload);

			return serverCall.Try();
		}

		/// <summary>
		/// upload the club name to foresight
		/// </summary>
		private string ClubUpload(string fsAuthToken, ClubUpload clubUpload)
		{
			// really important for fs server NOT to get a ClubUploadType in the serialization
			string serialized = Newtonsoft.Json.JsonConvert.SerializeObject(clubUpload);

			var clubUploadServerCall = new ClubUploadServerCall(fsAuthToken, clubUpload.SessionID, serialized);

			return clubUploadServerCall.Try();
		}

		public CurrentShotDetails ShotInProgress
		{
			get
			{
				lock (shotsLock)
				{
					// More than one pending shot breaks into the debugger but still returns the
					// oldest one.
					var shots = currentShots.Where(x => x.Completed == null || x.TruSimShot == null).ToList();
					if (shots.Count == 0)
						return null;
					else if (shots.Count != 1)
						AppBase.TryToBreak();
					return shots[0];
				}
			}
		}

		public void TerminateAllSessions()
		{
			// Ends the session of every player under the data-source lock, whether or not they
			// were in the game.
			using (playerDataSource.Lock(out var players))
			{
				// we're done
				foreach (var player in players)
					player.Session.EndForesightGameSession();
			}
		}

		/// <summary>
		/// Runs through the Round setter while the game locker is held; existing sessions end first
		/// so that shots of the previous round cannot upload into the new one.
		/// </summary>
		private void RoundStarting()
		{
			lock (shotsLock)
			{
				// we're done
				TerminateAllSessions();

				// whatever game/round was in progress is now gone
				currentShots.Clear();

				// find out who we've gotta setup

				using (playerDataSource.Lock(out var players))
				{
					foreach (var player in players)
					{
						if (!player.Session.IsInForesightGameSession)
						{
							// Only players listed in the started game get a session; others stay
							// without one until their first completed shot.
							foreach (var playerE6Guid in CurrentGame.Game.Params.Players)
							{
								if (player.E6Guid == playerE6Guid)
								{
									player.Session.StartForesightGameSession(CurrentGame);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Takes gamesLock before shotsLock, the same order as MainMenu, to avoid deadlock between
		/// them.
		/// </summary>
		internal void FinalizeRound(ReportRoundUpdate report)
		{
			AssertRT.IsTrue(report.Data.finalized, "Only call this function if the report is telling us the round is finalized");

			lock (gamesLock)
			{
				lock (shotsLock)
				{
					if (CurrentGame != null && CurrentGame.Round != null && report.round_id == CurrentGame.Round.round_id)
					{
						// we're in a game and the finalize event is our current round
						CurrentGame.Round = null;
					}
					else
					{
						// not our current round, let's find a game we were playing
						var matchingGames = EndedGames.Where(x => x.Round != null && x.Round.round_id == report.round_id).ToArray();
						// Zero or several ended games matching the round id break into the
						// debugger and nothing is removed.
						if (matchingGames.Length == 1)
						{
							// terminate an obsolete game
							endedGames.Remove(matchingGames[0]);
						}
						else
						{
							AppBase.TryToBreak();
						}
					}
				}
			}
		}

		internal void MainMenu()
		{
			lock (gamesLock)
			{
				lock (shotsLock)
				{
					// Raises the change callback while both locks are held.
					GameInProgress = false;

					if (CurrentGame != null)
					{
						if (CurrentGame.Game != null)
							endedGames.Add(CurrentGame);
						CurrentGame = null;
					}

					currentShots.Clear();

					TerminateAllSessions();
				}
			}
		}

		public void FinalizeShot(ReportShotUpdate report)
		{
			AssertRT.IsTrue(report.Data.finalized);

			CurrentShotDetails found = null;
			lock (shotsLock)
			{
				// search from latest to oldest
				for (int i = currentShots.Count - 1; i >= 0; i--)
				{
					var shot = currentShots[i];
					if (shot.PlayerID == report.player_id && shot.Completed != null)
					{
						found = shot;
						break;
					}
				}
			}
			// Set outside shotsLock: the setter waits for the TruSim shot, which SetTruSimShot
			// stores under that lock.
			if (found != null) found.Finalize = report;
		}
	}
}
