/*
 * Dispatches each raw JSON message from the E6 simulator. Handle parses the text three times: as
 * Base to read its Type, as the typed base for that Type to read its Name, and as the concrete
 * message. The concrete message's contents then update the shared GameState, prompt a reply to E6
 * through RangeAPIConnection, or go to the onPlayerAdded callback. Unknown types or names and
 * failed parses become UnhandledE6MessageException, which Handle catches, logs and passes to
 * AppBase.TryToBreak. Exceptions of other kinds, such as those thrown from GameState, leave
 * Handle.
 */
using PRIBEVIO.E6.Players;
using PRIBEVIO.E6.RangeAPI;
using PRIBEVIO.E6.RangeAPI.MessagesFromE6;
using static PRIBEVIO.E6.RangeAPI.MessagesFromE6.Callbacks;
using static PRIBEVIO.E6.RangeAPI.MessagesFromE6.Notifications;
using static PRIBEVIO.E6.RangeAPI.MessagesFromE6.Responses;
using Newtonsoft.Json;
using System;

namespace PRIBEVIO.E6.RangeAPI
{
    internal class InteropHandler : IBaseAPIHandler
    {
        /// <summary>
        /// Called with the user ID from each AddUser response.
        /// </summary>
        private readonly Action<string> onPlayerAdded;
        private readonly GameState StateMachine;
        private readonly IPlayerDataSource playerDataSource;
        /// <summary>
        /// Set by the owner after construction. It is used without a null check when E6 adds an
        /// unknown player to the roster, so it must be assigned before such messages arrive.
        /// </summary>
        public Connection RangeAPIConnection;


        public InteropHandler(GameState stateMachine, IPlayerDataSource playerDataSource, Action<string> onPlayerAdded)
        {
            this.onPlayerAdded = onPlayerAdded;
            this.StateMachine = stateMachine;
            this.playerDataSource = playerDataSource;
        }

        public virtual void Handle(string raw)
        {
            try
            {
                Base baseMessage;
                try
                {
                    // Only Type is read here; a failure logs the raw text and is wrapped so that
                    // the catch at the end of Handle reports it.
                    baseMessage = JsonConvert.DeserializeObject<Base>(raw);
                }
                catch (Exception e)
                {
                    Console.WriteLine("WARNING - Failed to parse base RANGEAPI MESSAGE: raw: " + raw);
                    throw new UnhandledE6MessageException(e);
                }
                switch (baseMessage.Type)
                {
                    case BaseTypes.Callback:
                        var callback = ParseBase<BaseCallback>(raw);
                        switch (callback.Name)
                        {
                            case CallbackTypes.ReportArrivedAtMainMenus:
                                // Callbacks that get a bare Parse only have their shape checked: a
                                // message that does not fit raises UnhandledE6MessageException,
                                // and no state changes.
                                Parse<ReportArrivedAtMainMenus>(raw);
                                break;
                            case CallbackTypes.SimulatorLocked:
                                SimulatorLocked simLockCallback = Parse<SimulatorLocked>(raw);
                                // The reported lock flag is copied straight onto the state
                                // machine.
                                StateMachine.SimulatorLocked = simLockCallback.Params.Locked;
                                break;
                            case CallbackTypes.PlayerAddedToRoster:
                                {
                                    var addedToRoster = Parse<PlayerAddedToRoster>(raw);
                                    // If the data source cannot resolve the roster entry's ID, a
                                    // removal for that ID is sent back through RangeAPIConnection.
                                    var player = playerDataSource.GetE6Player(addedToRoster.Params.PlayerID);
                                    if (player == null)
                                    {
                                        // E6 auto-generates players and adds them to the roster.
                                        RangeAPIConnection.RemovePlayerFromRoster(addedToRoster.Params.PlayerID);
                                    }
                                    break;
                                }
                            case CallbackTypes.PlayerRemovedFromRoster:
                                Parse<PlayerRemovedFromRoster>(raw);
                                break;
                            case CallbackTypes.ModeOfPlaySet:
                                // The mode name is compared trimmed and upper-cased, so "None" and
                                // " none " both return the state machine to the main menu.
                                if (Parse<ModeOfPlaySet>(raw).Params.Name.SafeTrim().ToUpper() == "NONE")
                                {
                                    // When we tell E6.exe to exit the game, we get this.
                                    StateMachine.MainMenu();
                                }
                                break;
                            case CallbackTypes.CourseSelected:
                                CourseSelected courseSelected = Parse<CourseSelected>(raw);
                                StateMachine.NewGame(courseSelected);
                                break;
                            case CallbackTypes.GameStarted:
                                GameStarted gameStarted = Parse<GameStarted>(raw);
                                // CurrentGame is dereferenced here, so it must be non-null when
                                // GameStarted arrives.
                                StateMachine.CurrentGame.Game = gameStarted;
                                StateMachine.GameInProgress = true;
                                break;
                            case CallbackTypes.SetupForShot:
                                SetupForShot setupForShot = Parse<SetupForShot>(raw);
                                StateMachine.NewShot(setupForShot);
                                break;
                            case CallbackTypes.ShotStarted:
                                ShotStarted shotStarted = Parse<ShotStarted>(raw);
                                // The event fills the first of the player's current shots that has
                                // no Started yet; for example, with shot A already started and
                                // shot B not, B gets it. If every shot is already started, the
                                // event is dropped.
                                foreach (var shot in StateMachine.CurrentShots(shotStarted.Params.PlayerID))
                                {
                                    if (shot.Started == null)
                                    {
                                        shot.Started = shotStarted;
                                        break;
                                    }
                                }
                                break;
                            case CallbackTypes.ShotCompleted:
                                ShotCompleted shotCompleted = Parse<ShotCompleted>(raw);
                                // Same first-empty-slot rule as ShotStarted, applied to Completed.
                                foreach (var shot in StateMachine.CurrentShots(shotCompleted.Params.PlayerID))
                                {
                                    if (shot.Completed == null)
                                    {
                                        shot.Completed = shotCompleted;
                                        break;
                                    }
                                }
                                break;
                            case CallbackTypes.SessionClosed:
                                Parse<SessionClosed>(raw);
                                break;
                            case CallbackTypes.ReportPostGameData:
                                Parse<ReportPostGameData>(raw);
                                break;
                            default:
                                throw new UnhandledE6MessageException(callback.Name);
                        }
                        break;
                    case BaseTypes.Response:
                        var response = ParseBase<BaseResponse>(raw);
                        switch (response.Name)
                        {
                            case ResponseTypes.AddUser:
                                {
                                    AddUser addUser = Parse<AddUser>(raw);
                                    // The AddUser reply is how the owner learns a user was added;
                                    // its user_id goes to onPlayerAdded.
                                    onPlayerAdded(addUser.user_id);
                                    break;
                                }
                            default:
                                throw new UnhandledE6MessageException(response.Name);
                        }
                        break;
                    case BaseTypes.Notify:
                        var notification = ParseBase<BaseNotification>(raw);
                        switch (notification.Name)
                        {
                            case NotificationTypes.ReportRound:
                                {
                                    ReportRound roundDetails = Parse<ReportRound>(raw);
                                    // The round report replaces CurrentGame.Round, so like
                                    // GameStarted it needs CurrentGame to be set.
                                    StateMachine.CurrentGame.Round = roundDetails;
                                    break;
                                }
                            case NotificationTypes.ReportShot:
                                {
                                    ReportShot shotDetails = Parse<ReportShot>(raw);
                                    // Same first-empty-slot rule, applied to Report and keyed by
                                    // the report's player_id.
                                    foreach (var shot in StateMachine.CurrentShots(shotDetails.player_id))
                                    {
                                        if (shot.Report == null)
                                        {
                                            shot.Report = shotDetails;
                                            break;
                                        }
                                    }
                                    break;
                                }
                            case NotificationTypes.ReportShotUpdate:
                                {
                                    ReportShotUpdate updateDetails = Parse<ReportShotUpdate>(raw);
                                    // Only finalized shot updates reach the state machine; interim
                                    // ones are parsed and dropped.
                                    if (updateDetails.Data.finalized)
                                    {
                                        StateMachine.FinalizeShot(updateDetails);
                                    }
                                    break;
                                }
                            case NotificationTypes.ReportRoundUpdate:
                                {
                                    ReportRoundUpdate updateDetails = Parse<ReportRoundUpdate>(raw);
                                    // As with shot updates, only finalized round updates are
                                    // passed on.
                                    if (updateDetails.Data.finalized)
                                    {
                                        StateMachine.FinalizeRound(updateDetails);
                                    }
                                    break;
                                }
                            default:
                                throw new UnhandledE6MessageException(notification.Name);
                        }
                        break;
                    case BaseTypes.Return:
                        Parse<FunctionReturn>(raw);
                        break;
                    case BaseTypes.RequestResponse:
                        Parse<RequestResponse>(raw);
                        break;
                    case BaseTypes.FunctionResponse:
                        Parse<FunctionResponse>(raw);
                        break;
                    default:
                        // An unknown Type ends up here and is reported by the catch below.
                        throw new UnhandledE6MessageException(baseMessage.Type);
                }
            }
            catch (UnhandledE6MessageException e)
            {
                // Logs what is known about the failure: the inner exception type, and the
                // unrecognised value with its type when one was given.
                Console.WriteLine("WARNING - Failed to parse message from E6 - attempting to log more details...");
                if (e.InnerException != null)
                {
                    Console.WriteLine("Inner exception type: " + e.InnerException.GetType());
                }
                if (e.UnknownValue != null)
                {
                    Console.WriteLine("UnknownValue value type: " + e.UnknownValue.GetType());
                    Console.WriteLine("Unknown value: " + e.UnknownValue);
                }
                Console.WriteLine(e);
                AppBase.TryToBreak(e);
            }
        }

        /// <summary>
        /// Parses the full concrete message; any failure goes to AppBase.TryToBreak and is then
        /// rethrown wrapped, so Handle's catch logs it and dispatch of that message stops.
        /// </summary>
        private static T Parse<T>(string raw)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(raw, new JsonSerializerSettings { MissingMemberHandling = MissingMemberHandling.Ignore });
            }
            catch (Exception e)
            {
                JsonConvert.DeserializeObject(raw);
                AppBase.TryToBreak(e);
                throw new UnhandledE6MessageException(e);
            }
        }

        /// <summary>
        /// Same as Parse but with default serializer settings; used for the typed base that
        /// supplies Name.
        /// </summary>
        private static T ParseBase<T>(string raw)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(raw);
            }
            catch (Exception e)
            {
                JsonConvert.DeserializeObject(raw);
                AppBase.TryToBreak(e);
                throw new UnhandledE6MessageException(e);
            }
        }
    }
}
