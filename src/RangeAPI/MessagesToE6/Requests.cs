/*
 * Request messages sent to E6, each named by its class through BaseRequest. AddUser carries the
 * player's ID and token at the top level, plus a Data object with profile details, preferences, a
 * profile image and quick stats. Data is marked to skip null properties when serialized, so
 * whatever the caller leaves unset is omitted, while value-type fields such as team, handicap and
 * is_guest are always written. DeletePlayer here is the request-type counterpart of the function
 * of the same name in Functions.
 */
using Newtonsoft.Json;

namespace PRIBEVIO.E6.RangeAPI.MessagesToE6
{
    class Requests
    {
        public class AddUser : BaseRequest
        {
            /// <summary>
            /// Actually not optional - this is the player GUID
            /// </summary>
            public string user_id { get; set; }

            /// <summary>
            /// Actually not opional - this is the player's FSX token thing - (i.e. Get({"EU_TOKEN"})
            /// </summary>
            public string security_token { get; set; }

            /// <summary>
            /// Sent both here and inside Data; Connection.AddUser sets both to false.
            /// </summary>
            public bool is_guest { get; set; }

            /// <summary>
            /// Connection.AddUser always sends false here.
            /// </summary>
            public bool grab_profile { get; set; }

            public AddUserData Data { get; set; }

            /// <summary>
            /// Null-valued properties of this class are left out of the JSON; for example, with
            /// phone and username unset neither key appears, while team still appears with its
            /// value.
            /// </summary>
            [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
            internal class AddUserData
            {
                public string displayName { get; set; }
                public string gender { get; set; }
                public string handedness { get; set; }
                public string phone { get; set; }
                public string id { get; set; }
                public int team { get; set; }
                /// <summary>
                /// Nested objects are dropped when null too, so profileImage and quickStats are
                /// absent unless set.
                /// </summary>
                public Preferences preferences { get; set; }
                public ProfileImage profileImage { get; set; }
                public QuickStats quickStats { get; set; }
                public string username { get; set; }
                public string bio { get; set; }
                public string countryAlpha3 { get; set; }
                public string email { get; set; }
                public string familyName { get; set; }
                public string givenName { get; set; }
                public int handicap { get; set; }
                public string image { get; set; }
                public bool is_guest { get; set; }
                public string phoneCountryCode { get; set; }
                public string phoneNumber { get; set; }
                public string profileImageID { get; set; }
            }

            /// <summary>
            /// Preferences has no null-skipping attribute of its own, so whether an unset string
            /// such as tempImagePath is written depends on the serializer settings.
            /// </summary>
            public class Preferences
            {
                public string ballIndicator { get; set; }
                public string ballIndicatorDistance { get; set; }
                public string ballScaling { get; set; }
                public string cameraType { get; set; }
                public bool enableQAM { get; set; }
                /// <summary>
                /// Connection.AddUser places the same handicap here as in Data.
                /// </summary>
                public int handicap { get; set; }
                public string language { get; set; }
                public string mainViewTracer { get; set; }
                public string pinIndicator { get; set; }
                public string playerColor { get; set; }
                public string puttingArrow { get; set; }
                public string puttingArrowFade { get; set; }
                public string quickLogin { get; set; }
                public string rememberOnSim { get; set; }
                public bool showQAMChangeSky { get; set; }
                public bool showQAMFlyby { get; set; }
                public bool showQAMGrid { get; set; }
                public bool showQAMInRoundPractice { get; set; }
                public bool showQAMMinimizeHUD { get; set; }
                public bool showQAMMulligan { get; set; }
                public bool showQAMPuttingLine { get; set; }
                public bool showQAMSwitchCam { get; set; }
                public string slowSwing { get; set; }
                public string teeColor { get; set; }
                public string teeHeight { get; set; }
                public string tempImagePath { get; set; }
                public string terrainGrid { get; set; }
                public string topViewTracer { get; set; }
            }

            /// <summary>
            /// Identity of a profile image: id, URL and name. Connection.AddUser sets
            /// profileImageID instead and leaves this null.
            /// </summary>
            public class ProfileImage
            {
                public string id { get; set; }
                public string imageURL { get; set; }
                public string name { get; set; }
            }

            /// <summary>
            /// Player summary numbers, all integers; Connection.AddUser does not fill them.
            /// </summary>
            public class QuickStats
            {
                public int averageDriveDistance { get; set; }
                public int averagePuttDistance { get; set; }
                public int bestDriveDistance { get; set; }
                public int bestPuttDistance { get; set; }
                public int drivingAccuracy { get; set; }
                public int greenInRegulation { get; set; }
                public int holesPlayed { get; set; }
                public int shotCount { get; set; }
            }

        }

        /// <summary>
        /// Serializes with Name DeletePlayer and Type Request, which tells it apart from
        /// Functions.DeletePlayer.
        /// </summary>
        public class DeletePlayer : BaseRequest
        {
            public string PlayerID { get; set; }
        }
    }
}
