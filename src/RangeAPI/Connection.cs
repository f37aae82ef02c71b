/*
 * Sends commands to the E6 simulator through the base API client. Each public method builds one
 * outgoing message object, passes it to SendJson and returns nothing. Replies and events arrive
 * separately through the InteropHandler given to the constructor; for example, the AddUser
 * response reports the new user ID through that handler's callback. AddUser registers a player
 * with a fixed set of profile and preference defaults, filled in with the player's own ID, token,
 * name, email, handedness, handicap and phone number.
 */
using PRIBEVIO.E6.Players;
using PRIBEVIO.E6.RangeAPI.MessagesToE6;
using System;

namespace PRIBEVIO.E6.RangeAPI
{
    sealed internal class Connection : BaseAPIClient<InteropHandler>
    {
        /// <summary>
        /// The numeric, Guid and key arguments are fixed values handed straight to the base client;
        /// the handler and onConnected are passed on unchanged.
        /// </summary>
        public Connection(IE6ProcessManager e6ProcessManager, InteropHandler handler, Action onConnected) 
            : base(e6ProcessManager, handler,  onConnected, 2484, new Guid("00000000-0000-0000-0000-000000000000"), "YOUR_RANGE_API_KEY")
        {
        }

        public void AddUser(IPlayer player)
        {
            // Fields not set here, such as phone, id, username, profileImage and quickStats, stay
            // null and are left out of the Data object when serialized because of its
            // null-handling attribute. Handicap is sent both in Data and in preferences.
            SendJson(new Requests.AddUser
            {
                user_id = player.E6Guid,
                security_token = player.E6SecurityToken,
                grab_profile = false,
                is_guest = false,
                Data = new Requests.AddUser.AddUserData
                {
                    bio = "",
                    countryAlpha3 = "",
                    displayName = player.LocalPlayerName,
                    email = player.E6FullUserEmail,
                    familyName = "",
                    gender = "undisclosed",
                    givenName = "",
                    handedness = player.LocalPlayerHandedness.ToString().ToLower(),
                    handicap = player.LocalPlayerHandicap,
                    image = "..\\PlayerArt\\close-putt.jpg",
                    is_guest = false,
                    phoneCountryCode = "",
                    phoneNumber = player.E6LimitedUserPhoneNumber.ToString(false),
                    profileImageID = "bdb45da0-6980-4c66-831a-08f3d0831da7",
                    team = -1,
                    preferences = new Requests.AddUser.Preferences
                        {
                            ballIndicator = "Auto",
                            ballIndicatorDistance = "Total Distance",
                            ballScaling = "Small",
                            cameraType = "Follow Mode",
                            enableQAM = true,
                            handicap = player.LocalPlayerHandicap,
                            language = "English",
                            mainViewTracer = "Comet",
                            pinIndicator = "Always On",
                            playerColor = "FF00FFFF",
                            puttingArrow = "Align Break",
                            puttingArrowFade = "Off",
                            quickLogin = "Off",
                            rememberOnSim = "Off",
                            showQAMChangeSky = true,
                            showQAMFlyby = true,
                            showQAMGrid = true,
                            showQAMInRoundPractice = true,
                            showQAMMinimizeHUD = true,
                            showQAMMulligan = true,
                            showQAMPuttingLine = true,
                            showQAMSwitchCam = true,
                            slowSwing = "Off",
                            teeColor = "Blue",
                            teeHeight = "Medium",
                            terrainGrid = "On",
                            topViewTracer = "Solid"
                        }
                    }
                }
            );
        }

        /// <summary>
        /// Sends the function-type DeletePlayer from Functions, not the request-type one in
        /// Requests.
        /// </summary>
        public void RemovePlayerFromGame(string e6PlayerGUID)
        {
            SendJson(new Functions.DeletePlayer {PlayerID = e6PlayerGUID});
        }

        /// <summary>
        /// InteropHandler uses this to drop roster entries for players the data source does not
        /// know.
        /// </summary>
        public void RemovePlayerFromRoster(string e6PlayerGUID)
        {
            SendJson(new Functions.RemovePlayerFromRoster {PlayerID = e6PlayerGUID});
        }

        public void LockSimulator()
        {
            SendJson(new Functions.LockSimulator());
        }

        /// <summary>
        /// The reset message always carries ClearPlayerRoster as false, so it never asks for the
        /// roster to be cleared.
        /// </summary>
        public void ResetSimulator()
        {
            SendJson(new Functions.ResetSimulator());
        }

        public void LoadCourse(string courseName)
        {
            SendJson(new Functions.LoadCourse {CourseName = courseName});
        }
        
        public void ShutdownSimulator()
        {
            SendJson(new Functions.ShutdownSimulator());
        }
    }
}
