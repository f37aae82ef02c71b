/*
 * Provides extension methods that tally round statistics on an EndSession, look players up by
 * guid, turn login results into text for the user, and register a player with the web service.
 * E6Upsert picks the full or limited user path. Each path checks its credentials and signs in only
 * when the stored token is missing or near expiry. It then saves the returned guid, token and
 * expiry on the player and sends the player's name, handedness and handicap as an update. Sign-in
 * and update failures come back as false with a message for the user, while an unhandled user type
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using PRIBEVIO.E6.Foresight.MessagesToForesight;
using static PRIBEVIO.E6.GameState;
using PRIBEVIO.E6.Players;
using PRIBEVIO.E6.RangeAPI;
using PRIBEVIO.SDK;
using WebE6 = PRIBEVIO.E6.WebServices.E6;

namespace PRIBEVIO
{
   public static class ExtensionsE6
   {
      internal static void AddHoleScore(this EndSession session, double diff)
      {
         // The difference is truncated toward zero, so 1.9 counts as a bogey and -0.5 as a par;
         // anything beyond -3..2 falls to the default and is not counted.
         switch ((int)diff)
         {
            case -3: session.Albatrosses++; break;
            case -2: session.Eagles++; break;
            case -1: session.Birdies++; break;
            case 0: session.Pars++; break;
            case 1: session.Bogeys++; break;
            case 2: session.DoubleBogeys++; break;
            default: AppBase.TryToBreak(); break;
         }
      }
      internal static void AddShot(this EndSession session, int hole, double drive)
      {
         // Keeps a running average: drives of 200 and 250 give a total of 450 and an average of
         // 225. Only a strictly longer drive replaces the record, so a tie keeps the earlier hole.
         session.TotalShots++;
         session.TotalDistance_M += drive;
         session.DriveAvg_M = session.TotalDistance_M / session.TotalShots;
         if (drive > session.LongestDrive_M)
         {
            session.LongestDrive_M = drive;
            session.LongestDriveHole = hole;
         }
      }

      public static Player GetE6Player(this IPlayerDataSource dataSource, string e6PlayerGUID)
      {
         IReadOnlyList<Player> players;
         // The guid comparison is exact and case-sensitive and runs while the data source is
         // locked; the first match wins and no match returns null.
         using (dataSource.Lock(out players)) foreach (Player p in players) if (p.E6Guid == e6PlayerGUID) return p;
         return null;
      }

      public static string ToStringToShowUser(this FSXLoginResponse result)
      {
         switch (result)
         {
            // Any value without a case below throws instead of yielding text.
            default: throw Unhandled.Value(result);
            
            case FSXLoginResponse.UserNotFound: return "Username not found";
            case FSXLoginResponse.UserBlocked: return "User is blocked";
            case FSXLoginResponse.UserAccountWaitingActivation: return "User not activated";
            case FSXLoginResponse.PasswordNotMatching: return "Password not matching";
            case FSXLoginResponse.UnknownError: return "Unknown error has occured";
            case FSXLoginResponse.EmptyError: return "Login failed without an error message";
         }
      }

      /// <summary>
      /// Same exact match as GetE6Player, but over a list the caller already holds and without
      /// taking a lock.
      /// </summary>
      public static Player FindE6(this IReadOnlyList<Player> players, string e6guid)
      {
         foreach (Player p in players) if (p.E6Guid == e6guid) return p;
         return null;
      }

      /// <summary>
      /// A player counts as signed in only with both a guid and a token, and only while the token
      /// has more than two days left.
      /// </summary>
      static bool E6IsAuthenticated(this IPlayer player)
      {
         if (string.IsNullOrWhiteSpace(player.E6Guid)) return false;
         if (string.IsNullOrWhiteSpace(player.E6SecurityToken)) return false;
         // With a token expiring in, say, 36 hours this returns false, so the caller signs in
         // again before the token can lapse.
         if (player.E6SecurityTokenExpiration <= DateTime.Now + TimeSpan.FromDays(2.0)) return false;
         return true;
      }

      public static bool E6Upsert(this IPlayer player, out string upsertErrorToShowUser)
      {
         // User types other than Full and Limited reach the throw after the switch.
         switch (player.E6UserType)
         {
            case E6UserType.Full: return E6UpsertFullUser(out upsertErrorToShowUser);
            case E6UserType.Limited: return E6UpsertLimitedUser(out upsertErrorToShowUser);
         }
         throw Unhandled.Value(player.E6UserType);

         bool E6UpsertFullUser(out string errorToShowUser)
         {
            // Both checks happen before any network call, so a blank field never reaches the login
            // service.
            if (string.IsNullOrWhiteSpace(player.E6FullUserEmail) || string.IsNullOrWhiteSpace(player.E6FullUserPassword))
            {
               errorToShowUser = "Email and Password can not be empty";
               return false;
            }
            // A token still valid for more than two days skips login and goes straight to the
            // profile update.
            if (!E6IsAuthenticated(player))
            {
               var authResponse = player.AuthenticateFullUser();
               if (authResponse.ResponseError != null)
               {
                  string error = "Error logging in E6 user (" + player.E6FullUserEmail + "): " + authResponse.ResponseError.detail;
                  Console.WriteLine(error);
                  errorToShowUser = error;
                  return false;
               }

               var reply = authResponse.ResponseSuccess;
               player.E6Guid = reply.subjectID;
               player.E6SecurityToken = reply.token;
               // The returned identity replaces what the player held; an expiry string that
               // DateTime.Parse cannot read throws.
               player.E6SecurityTokenExpiration = DateTime.Parse(reply.expiresAt);
            }
            return E6UpsertUpdateUser(out errorToShowUser);
         }
         bool E6UpsertLimitedUser(out string errorToShowUser)
         {
            // The limited path signs in by phone number alone, with no password.
            if (PhoneNumberE6.Empty == player.E6LimitedUserPhoneNumber)
            {
               errorToShowUser = "Phone Number can not be empty";
               return false;
            }
            if (!E6IsAuthenticated(player))
            {
               var authResponse = player.AuthenticateLimitedUserByPhoneNumber();
               if (authResponse.ResponseError != null)
               {
                  string error = $"Error logging in E6 user ({player.E6LimitedUserPhoneNumber}): {authResponse.ResponseError.detail}";
                  Console.WriteLine(error);
                  errorToShowUser = error;
                  return false;
               }

               var reply = authResponse.ResponseSuccess;
               player.E6Guid = reply.subjectID;
               player.E6SecurityToken = reply.token;
               player.E6SecurityTokenExpiration = DateTime.Parse(reply.expiresAt);
            }
            return E6UpsertUpdateUser(out errorToShowUser);
         }
         bool E6UpsertUpdateUser(out string errorToShowUser)
         {
            var updateResult = WebE6.UpdateUser(new WebE6.API.Requests.UpdateUser()
            {
               AuthBearerToken = player.E6SecurityToken,
               userID = player.E6Guid,
               displayName = player.LocalPlayerName,
               handedness = player.LocalPlayerHandedness.ToString().ToLower(),
               preferences = new WebE6.API.E6ConnectPreferences()
               {
                  handicap = player.LocalPlayerHandicap,
               },
            });
            // A failed update still leaves the guid and token from the sign-in step stored on the
            // player.
            bool result = updateResult.Successful;
            if (result == false)
            {
               string error = "Error updating E6 user: " + updateResult.ResponseError.detail;
               Console.WriteLine("===========ERROR: " + error);
               AppBase.TryToBreak();
               errorToShowUser = error;
            }
            else
            {
               // A null error goes with a true result, so callers can show the message only when
               // one is set.
               errorToShowUser = null;
            }

            return result;
         }
      }

      static WebE6.Response<WebE6.API.Responses.Authentication> AuthenticateLimitedUserByPhoneNumber(this IPlayer player)
      {
         return WebE6.LoginLimitedUserByPhoneNumber(new WebE6.API.Requests.LoginLimitedUserByPhoneNumber()
         {
            phoneNumber = player.E6LimitedUserPhoneNumber.ToString(false),
         });
      }
      static WebE6.Response<WebE6.API.Responses.Authentication> AuthenticateFullUser(this IPlayer player)
      {
         // The email is sent both as the email and as the username.
         return WebE6.LoginFullUserWithoutPhoneNumber(new WebE6.API.Requests.LoginFullUserWithoutPhoneNumber()
         {
            email = player.E6FullUserEmail,
            password = player.E6FullUserPassword,
            username = player.E6FullUserEmail,
         });
      }

      /// <summary>
      /// A game counts as valid only when course, round and simulator environment are all present;
      /// their contents are not checked.
      /// </summary>
      internal static bool IsValid(this CurrentGameDetails currentGame)
      {
         if (currentGame.Course == null) return false;
         if (currentGame.Round == null) return false;
         if (currentGame.TruSimEnvironment == null) return false;
         return true;
      }
   }
}
