/*
 * Opens a Foresight session. It passes no session token, so the body is sent exactly as
 * serialized. ParseResponse returns the FS-SESSIONID response header, matched by trimmed
 * upper-case name, in place of the body. A response without that header throws, and Run lets that
 * exception out.
 */
using System.Net;
using Newtonsoft.Json;
using PRIBEVIO.E6.Foresight.MessagesToForesight;

namespace PRIBEVIO.E6.Foresight.ServerCalls
{
    public class StartSession : BaseCallInfo
    {
        private const string url = "/api/session/play/start";

        public StartSession(string FSXLoggedInToken, MessagesToForesight.StartSession json)
            : base(FSXLoggedInToken, null, url, JsonConvert.SerializeObject(json))
        {
        }

        override protected string ParseResponse(string rawResponse, WebHeaderCollection headers)
        {
            for (int i = 0; i < headers.Count; i++)
            {
                string name = headers.Keys[i].SafeTrim().ToUpper();
                switch (name)
                {
                    case "FS-SESSIONID":
                        return headers[i];
                }
            }
            throw new System.Exception("FS-SESSIONID not found in response headers");
        }
    }
}
