namespace PRIBEVIO.E6.Foresight.ServerCalls
{
    /// <summary>
    /// Closes a session with its totals; the session token in its body is swapped in on each Run.
    /// </summary>
    public class EndSession : BaseCallInfo
    {
        private const string url = "/api/session/play/end";

        public EndSession(string fsAuthToken, string sessionToken, string json)
            : base(fsAuthToken, sessionToken, url, json)
        {
        }
    }
}
