using System;
using PRIBEVIO.E6;
using PRIBEVIO.E6.Foresight;

namespace Example
{
    /// <summary>
    /// The host's side of E6 and Foresight troubles: it prints them, and retries a failed Foresight
    /// call once.
    /// </summary>
    public class ProcessManager : IE6ProcessManager
    {
        public void ForesightConnectionFailed(ConnectionFailedException error)
        {
            Console.WriteLine("host: Foresight call failed: " + error.Message.Trim());
            bool retried = error.Retry();
            Console.WriteLine("host: retry " + (retried ? "succeeded" : "failed"));
        }

        public void E6ProcessClosedExternally()
        {
            Console.WriteLine("host: E6 process closed externally");
        }
    }
}
