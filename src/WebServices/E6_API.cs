/*
 * Declares the request and response shapes for the E6 web API. Request classes implement
 * Base.IRequestPost, IRequestAuthGet or IRequestAuthPatch. Each exposes a RequestURL path, and
 * authenticated ones also expose an AuthBearerToken. Response classes mirror what the service
 * returns, and several share the nested ProfileImage, QuickStats and Authentication types.
 */
namespace PRIBEVIO.E6.WebServices;

public static partial class E6
{
    public static class API
    {
        public class E6ConnectPreferences
        {
            /// <summary>
            /// Handicap value placed in the preferences object of update payloads and read back in
            /// UpdateMeOrUser.
            /// </summary>
            public int handicap { get; set; }
        }

        public static class Requests
        {
            // documentation is not accurate
            public class CreateLimitedUserByEmail : Base.IRequestPost
            {
                public string displayName { get; set; }
                public string email { get; set; }
                /// <summary>
                /// Computed from the constant, so every limited-user request carries the same
                /// customer string and it cannot be set per call.
                /// </summary>
                public string customer => LimitedUserCustomerString;

                /// <summary>
                /// Path used with the base address. All four create requests use users, while the
                /// login requests use authentications.
                /// </summary>
                public string RequestURL => "users";
                /// <summary>
                /// Getter-only with an initializer, so each limited create request carries the
                /// LIMITEDUSER permission, fixed at construction.
                /// </summary>
                public string[] permissions { get; } = ["LIMITEDUSER"];
            }

            // documentation is not accurate
            public class CreateLimitedUserByPhoneNumber : Base.IRequestPost
            {
                public string displayName { get; set; }
                public string phoneNumber { get; set; }
                public string customer => LimitedUserCustomerString;

                public string RequestURL => "users";
                public string[] permissions { get; } = ["LIMITEDUSER"];
            }

            // documentation is not accurate
            public class CreateFullUserWithoutPhoneNumber : Base.IRequestPost
            {
                public string displayName { get; set; }
                public string email { get; set; }
                public string password { get; set; }
                public string handedness { get; set; }

                /// <summary>
                /// Full users send a password and handedness, and no customer field.
                /// </summary>
                public string RequestURL => "users";
                // No LIMITEDUSER field
            }

            // documentation is not accurate
            public class CreateFullUserWithPhoneNumber : Base.IRequestPost
            {
                public string phoneNumber { get; set; }
                public string displayName { get; set; }
                public string email { get; set; }
                public string password { get; set; }
                public string handedness { get; set; }

                public string RequestURL => "users";
                // No LIMITEDUSER field
            }

            public class LoginLimitedUserByEmail : Base.IRequestPost
            {
                public string email { get; set; }
                public string customer => LimitedUserCustomerString;

                /// <summary>
                /// Limited logins send only a contact field plus the fixed customer, with no
                /// password.
                /// </summary>
                public string RequestURL => "authentications";
            }

            public class LoginLimitedUserByPhoneNumber : Base.IRequestPost
            {
                public string phoneNumber { get; set; }
                public string customer => LimitedUserCustomerString;

                public string RequestURL => "authentications";
            }

            public class LoginFullUserWithoutPhoneNumber : Base.IRequestPost
            {
                public string email { get; set; }
                public string username { get; set; }
                public string password { get; set; }

                public string RequestURL => "authentications";
            }

            public class LoginFullUserWithPhoneNumber : Base.IRequestPost
            {
                public string phoneNumber { get; set; }
                public string email { get; set; }
                public string password { get; set; }

                public string RequestURL => "authentications";
            }

            /// <summary>
            /// Inherits the profile fields from UpdatePayload and adds the token. The path is fixed
            /// to me, so userID does not change the URL.
            /// </summary>
            public class UpdateMe : UpdatePayload, Base.IRequestAuthPatch
            {
                public string userID { get; set; }

                public string AuthBearerToken { get; set; }

                public string RequestURL => "me";
            }

            public class UpdateUser : UpdatePayload, Base.IRequestAuthPatch
            {
                public string userID { get; set; }

                public string AuthBearerToken { get; set; }

                /// <summary>
                /// The path embeds userID directly. For example, abc gives users/abc, and a null
                /// userID gives just users/.
                /// </summary>
                public string RequestURL => "users/" + userID; // Restricted to admins
            }

            /// <summary>
            /// Shared field set for the UpdateMe and UpdateUser bodies.
            /// </summary>
            public class UpdatePayload
            {
                public string bio { get; set; }

                public string countryAlpha3 { get; set; }

                public string displayName { get; set; }

                public string familyName { get; set; }

                public string gender { get; set; }

                public string givenName { get; set; }

                public string handedness { get; set; }

                // Added manually - not currently support by mobile API
                public API.E6ConnectPreferences preferences { get; set; }

                public string profileImageID { get; set; }

                public string username { get; set; }
            }

            public static class Secure
            {
                public class GetUser : Base.IRequestAuthGet
                {
                    public string userID { get; set; }

                    public string AuthBearerToken { get; set; }

                    /// <summary>
                    /// Uses the same path form as UpdateUser, so a null userID gives users/.
                    /// </summary>
                    public string RequestURL => "users/" + userID;
                }

                public class GetMe : Base.IRequestAuthGet
                {
                    public string userID { get; set; }

                    public string AuthBearerToken { get; set; }

                    /// <summary>
                    /// userID goes into the query string as written. For example, abc gives
                    /// me?userID=abc.
                    /// </summary>
                    public string RequestURL => "me?userID=" + userID;
                }
            }
        }

        public static class Responses
        {
            /// <summary>
            /// Error shape for every Response in E6, because Response&lt;TSuccess&gt; fixes its
            /// error type to this class.
            /// </summary>
            public class Error
            {
                public string id { get; set; }
                public string code { get; set; }
                public string status { get; set; }
                public string detail { get; set; }
            }

            /// <summary>
            /// Returned by all four create calls, the limited email login and the full phone-number
            /// login. The token is in the nested authentication.
            /// </summary>
            public class CreateOrLogin
            {
                public bool activated { get; set; }
                public Authentication authentication { get; set; }
                public string dateCreated { get; set; }
                public string href { get; set; }
                public string id { get; set; }
                public string[] permissions { get; set; }

                public string phoneNumber { get; set; }
                public ProfileImage profileImage { get; set; }
            }

            /// <summary>
            /// Profile view that adds quickStats to the basic account fields.
            /// </summary>
            public class GetProfile
            {
                public bool activated { get; set; }
                public string dateCreated { get; set; }
                public string displayName { get; set; }
                public string email { get; set; }
                public string handedness { get; set; }
                public string href { get; set; }
                public string id { get; set; }
                public string[] permissions { get; set; }
                public ProfileImage profileImage { get; set; }

                public QuickStats quickStats { get; set; }
            }

            public class ProfileImage
            {
                public string id { get; set; }
                public string imageURL { get; set; }
                public string name { get; set; }
            }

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

            /// <summary>
            /// Returned directly by two of the logins and nested in CreateOrLogin. The timestamps
            /// are kept as strings and are not parsed.
            /// </summary>
            public class Authentication
            {
                public string expiresAt { get; set; }
                public string id { get; set; }
                public string issuedAt { get; set; }
                public string subjectID { get; set; }
                public string subjectType { get; set; }
                public string token { get; set; }
            }

            /// <summary>
            /// Shared result of GetUser, GetMe, UpdateMe and UpdateUser, so reads and updates
            /// deserialize into the same shape.
            /// </summary>
            public class UpdateMeOrUser
            {
                public bool activated { get; set; }
                public string bio { get; set; }
                public string countryAlpha3 { get; set; }
                public string dateCreated { get; set; }
                public string displayName { get; set; }
                public string email { get; set; }
                public string familyName { get; set; }
                public string gender { get; set; }
                public string givenName { get; set; }
                public string handedness { get; set; }
                public string href { get; set; }
                public string id { get; set; }
                public string phoneCountryCode { get; set; }

                public string phoneNumber { get; set; }

                // Added manually - not currently support by mobile API
                public API.E6ConnectPreferences preferences { get; set; }
                public ProfileImage profileImage { get; set; }
                public QuickStats quickStats { get; set; }
                public string username { get; set; }
            }
        }
    }
}
