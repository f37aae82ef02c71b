/*
 * Posts one serialized shot message to the shot play endpoint, with the session token marked in
 * the body so a retry can swap it.
 */
using Newtonsoft.Json;

namespace PRIBEVIO.E6.Foresight.ServerCalls
{
    public class ShotUpload : BaseCallInfo
    {
        private const string url = "/api/shot/play";

        public ShotUpload(string fsAuthToken, string sessionToken, MessagesToForesight.ShotUpload json)
            : base(fsAuthToken, sessionToken, url, JsonConvert.SerializeObject(json))
        {
        }
    }
}
