namespace PRIBEVIO.E6.Foresight.ServerCalls
{
    /// <summary>
    /// Uploads the club of a shot; the body comes serialized by the caller.
    /// </summary>
    public class ClubUpload : BaseCallInfo
    {
        private const string url = "/api/shot/club";

        public ClubUpload(string fsAuthToken, string sessionToken, string json)
            : base(fsAuthToken, sessionToken, url, json)
        {
        }
    }
}
