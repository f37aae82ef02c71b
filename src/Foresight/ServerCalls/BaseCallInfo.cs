/*
 * Base for Foresight server calls, each an HTTP POST of a JSON body with an FS-Authorization-Token
 * header. The constructor builds the full https URL from the configured base and stores the body
 * with the session token swapped for a placeholder. Just before sending, Run puts a token back in,
 * either the original or one passed by a retry. Run hands the response to the virtual
 * ParseResponse, turns connection failures into ConnectionFailedException and turns other HTTP
 * errors into a false result. Try wraps Run to give the trimmed result or null.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace PRIBEVIO.E6.Foresight.ServerCalls
{
    public abstract class BaseCallInfo
    {
        public readonly string FSAuthToken;
        public readonly string Url;
        public readonly string WriteToRequestStream;
        public readonly string SessionToken;

        /// <summary>
        /// Marker kept in the stored body wherever the session token appeared, so Run can insert a
        /// different token later.
        /// </summary>
        private const string SessionTokenPlaceholder = "*&^_SESSION_TOKEN_^&*";

        internal BaseCallInfo(string fsAuthToken, string sessionToken, string url, string writeToRequestStream)
        {
            FSAuthToken = fsAuthToken;
            SessionToken = sessionToken;
            Url = "https://" + PRIBEVIO.Config.E6.ForesightBaseURL + url;
            if (string.IsNullOrWhiteSpace(SessionToken))
            {
                WriteToRequestStream = writeToRequestStream;
            }
            else
            {
                // Every occurrence of the token text is replaced, wherever it sits; for example a
                // body {"id":"abc"} built with token abc is stored with the placeholder in place
                // of abc.
                WriteToRequestStream = writeToRequestStream.Replace(SessionToken, SessionTokenPlaceholder);
            }
        }

        /// <summary>
        /// Connection failures are not caught here, so ConnectionFailedException still reaches the
        /// caller; only other HTTP errors give null.
        /// </summary>
        public string Try()
        {
            string result;
            if (Run(out result))
            {
                return result.SafeTrim();
            }
            return null;
        }

        /// <summary>
        /// Connection failures throw ConnectionFailedException; other HTTP errors return false with
        /// successResult null. A retry passes the session token of the session it replays in.
        /// </summary>
        internal bool Run(out string successResult, string sessionToken = null)
        {
            try
            {
                // The config switch raises a WebException with ConnectFailure status, so it goes
                // through the same error path below as a real failure.
                if (PRIBEVIO.Config.Shared.ForceAllForesightCallsToFail == true)
                {
                    throw new WebException("Forced to fail via Config.Shared.ForceAllForesightCallsToFail", null, WebExceptionStatus.ConnectFailure, null);
                }

                var request = WebRequest.Create(Url) as HttpWebRequest;

                request.ContentType = "application/json";
                request.Method = "POST";
                request.Headers.Add("Authorization", "FS-Authorization-Token " + FSAuthToken);

                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    // A retry's token takes precedence over the stored one; a body built without a
                    // token holds no placeholder and is sent unchanged.
                    string toWrite = WriteToRequestStream.Replace(SessionTokenPlaceholder, sessionToken ?? SessionToken);
                    streamWriter.Write(toWrite);
                }

                var response = request.GetResponse() as HttpWebResponse;
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    string rawResponse = reader.ReadToEnd();
                    // Headers go along so that subclasses can take their result from them instead
                    // of from the body.
                    successResult = ParseResponse(rawResponse, response.Headers);
                    Console.WriteLine(Url + " success response: " + successResult);
                    return true; // success
                }
            }
            catch (WebException e)
            {
                string responseDetails = "";
                // The error body, when there is one, is added to the message: formatted if it
                // parses as JSON, otherwise as raw text.
                if (e.Response != null)
                {
                    using (var reader = new StreamReader(e.Response.GetResponseStream()))
                    {
                        string rawResponse = reader.ReadToEnd();
                        try
                        {
                            var jsonResponse = Newtonsoft.Json.JsonConvert.DeserializeObject(rawResponse);
                            responseDetails = String.Format("JsonResponseInfo: {0}\r\n", jsonResponse);
                        }
                        catch
                        {
                            responseDetails = "NonJsonResponse: " + rawResponse + "\r\n";
                        }

                    }
                }

                string exceptionMessage = BuildServerConnectionFailureMessage(this.Url, e, responseDetails);
                // Connection-level failures carry this call out inside the exception so the caller
                // can Retry it.
                if (e.IsConnectionException())
                {
                    throw new ConnectionFailedException(this, exceptionMessage, e);
                }
                else
                {
                    successResult = null;
                    return false;
                }

            }
            catch (SocketException e)
            {
                var exceptionMessage = BuildServerConnectionFailureMessage(Url, e, "");
                throw new ConnectionFailedException(this, exceptionMessage, e);
            }
        }

        /// <summary>
        /// The default result is the body parsed as JSON and turned back into text; a parse error
        /// here is not caught by Run's handlers.
        /// </summary>
        virtual protected string ParseResponse(string rawResponse, WebHeaderCollection headers)
        {
            var parsedResponse = JsonConvert.DeserializeObject(rawResponse);
            return parsedResponse.ToString();
        }

        private static string BuildServerConnectionFailureMessage(string url, Exception e, string details)
        {
            var res = $"Call to {url} failed - Exception Message: {e.Message}\r\n";
            if (!string.IsNullOrWhiteSpace(details))
            {
                res += details + "\r\n";
            }
            Console.WriteLine(res);
            return res;
        }
    }
}
