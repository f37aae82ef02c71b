/*
 * Raised when a Foresight server call fails at the connection level, and keeps the failed call so
 * it can be replayed. Retry replays that call inside a fresh session. It starts a session, reusing
 * the failed call when that call was itself a StartSession, then runs the failed call with the new
 * session ID, then ends the session. Any step that returns false or throws makes Retry return
 * false.
 */
using PRIBEVIO.E6.Foresight.ServerCalls;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Sockets;

namespace PRIBEVIO.E6.Foresight
{
    [Serializable()]
    public class ConnectionFailedException : Exception
    {
        /// <summary>
        /// The call whose connection failed; Retry reads its auth token and runs it again.
        /// </summary>
        public readonly BaseCallInfo CallInfo;

        public ConnectionFailedException(BaseCallInfo callInfo, string message, WebException inner)
            : base(message, inner)
        {
            CallInfo = callInfo;
        }

        public ConnectionFailedException(BaseCallInfo callInfo, string message, SocketException inner)
            : base(message, inner)
        {
            CallInfo = callInfo;
        }

        /// <returns>true if it succeeded, otherwise false</returns>
        public bool Retry()
        {
            try
            {
                StartSession startCall;
                BaseCallInfo otherCall;
                if (CallInfo is StartSession)
                {
                    startCall = CallInfo as StartSession;
                    otherCall = null;
                }
                else
                {
                    startCall = new StartSession(CallInfo.FSAuthToken, new MessagesToForesight.StartSession());
                    otherCall = CallInfo;
                }

                string sessionID;
                if (!startCall.Run(out sessionID))
                {
                    return false;
                }

                if (otherCall != null)
                {
                    // Passing sessionID puts the new ID where the body's placeholder is, so the
                    // replay lands in the new session and not in the one the failed call was built
                    // for.
                    if (!otherCall.Run(out _, sessionID))
                    {
                        return false;
                    }
                }

                var json = Newtonsoft.Json.JsonConvert.SerializeObject(new MessagesToForesight.EndSession(sessionID));
                var endCall = new EndSession(CallInfo.FSAuthToken, sessionID, json);
                if (!endCall.Run(out _))
                {
                    return false;
                }

                return true;


            }catch
            {

            }
            return false;
        }
    }
}
