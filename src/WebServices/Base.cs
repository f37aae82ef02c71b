/*
 * Sends JSON HTTP requests and turns each reply into a typed success-or-error result. A request
 * class is built from a base URL and a body object, and the body's marker interface picks the verb
 * and whether a bearer header is added. POST and PATCH bodies are serialized and written while the
 * request is being constructed. Run reads the reply, parsing a normal body as the success type and
 * an error reply's body as the error type. RunRequest then passes the raw text and both parsed
 * objects to a builder that creates a Response, which requires exactly one of them.
 */
using System;
using System.IO;
using System.Net;
using Newtonsoft.Json;

namespace PRIBEVIO.E6.WebServices
{
	public partial class Base
	{
		/// <summary>
		/// Run's own bool is ignored here: the builder decides success from which parsed object is
		/// non-null. An HTTP error with a body still yields a response object, while failures
		/// without a response propagate. A success body that parses to null, such as the literal
		/// null, makes the Response constructor throw.
		/// </summary>
		internal static TResponse RunRequest<TResponse, TBody, TSuccess, TError>(Func<string, TError, TSuccess, TResponse> responseBuilder, RequestBase<TBody, TSuccess, TError> client) where TResponse : Response<TSuccess, TError> where TError : class where TSuccess : class where TBody : IRequestBase
		{
			client.Run();
			return responseBuilder.Invoke(client.RawResponse, client.ResponseError, client.Response);
		}

		/// <summary>
		/// Each of these helpers only picks the request class whose constraint matches the body's
		/// marker interface, so the body type decides the HTTP verb and whether a bearer header is
		/// sent.
		/// </summary>
		internal static TResponse RunRequestPost<TResponse, TBody, TSuccess, TError>(Func<string, TError, TSuccess, TResponse> responseBuilder, string BaseURL, TBody body) where TResponse : Response<TSuccess, TError> where TError : class where TSuccess : class where TBody : IRequestPost
		{
			var client = new RequestPost<TBody, TSuccess, TError>(BaseURL, body);
			return RunRequest<TResponse, TBody, TSuccess, TError>(responseBuilder, client);
		}

		internal static TResponse RunRequestPatch<TResponse, TBody, TSuccess, TError>(Func<string, TError, TSuccess, TResponse> responseBuilder, string BaseURL, TBody body) where TResponse : Response<TSuccess, TError> where TError : class where TSuccess : class where TBody : IRequestPatch
		{
			var client = new RequestPatch<TBody, TSuccess, TError>(BaseURL, body);
			return RunRequest<TResponse, TBody, TSuccess, TError>(responseBuilder, client);
		}

		internal static TResponse RunRequestAuthPatch<TResponse, TBody, TSuccess, TError>(Func<string, TError, TSuccess, TResponse> responseBuilder, string BaseURL, TBody body) where TResponse : Response<TSuccess, TError> where TError : class where TSuccess : class where TBody : IRequestAuthPatch
		{
			var client = new RequestAuthPatch<TBody, TSuccess, TError>(BaseURL, body);
			return RunRequest<TResponse, TBody, TSuccess, TError>(responseBuilder, client);
		}

		internal static TResponse RunRequestGet<TResponse, TBody, TSuccess, TError>(Func<string, TError, TSuccess, TResponse> responseBuilder, string BaseURL, TBody body) where TResponse : Response<TSuccess, TError> where TError : class where TSuccess : class where TBody : IRequestGet
		{
			var client = new RequestGet<TBody, TSuccess, TError>(BaseURL, body);
			return RunRequest<TResponse, TBody, TSuccess, TError>(responseBuilder, client);
		}

		internal static TResponse RunRequestAuthGet<TResponse, TBody, TSuccess, TError>(Func<string, TError, TSuccess, TResponse> responseBuilder, string BaseURL, TBody body) where TResponse : Response<TSuccess, TError> where TError : class where TSuccess : class where TBody : IRequestAuthGet
		{
			var client = new RequestAuthGet<TBody, TSuccess, TError>(BaseURL, body);
			return RunRequest<TResponse, TBody, TSuccess, TError>(responseBuilder, client);
		}

		/// <summary>
		/// Holds one HttpWebRequest and its outcome; the result properties throw until Run has
		/// finished through one of its two handled paths.
		/// </summary>
		public class RequestBase<TRequest, TResponse, TError>
			where TRequest : IRequestBase
			where TResponse : class
			where TError : class
		{
			protected readonly HttpWebRequest request;

			private bool requestRun;
			private TResponse response;
			private TError error;
			private string rawResponse;

			/// <summary>
			/// The URL is BaseURL followed directly by the body's RequestURL with no separator
			/// added, so one of them must supply the slash. Accept defaults to an authentication
			/// vendor media type unless a caller passes another.
			/// </summary>
			protected RequestBase(string BaseURL, TRequest body, string method, string contentType = "application/json", string accept = "application/vnd.authentication+json")
			{
				request = (HttpWebRequest)WebRequest.Create(BaseURL + body.RequestURL);
				request.Method = method;
				request.ContentType = contentType;
				request.Accept = accept;
				request.AllowAutoRedirect = true;
			}

			private void AssertRequestRun()
			{
				if (!requestRun)
					throw new Exception("You must call Run before accessing the Response, RawResponse, or ResponseError results");
			}

			public TResponse Response
			{
				get
				{
					AssertRequestRun();
					return response;
				}
			}

			public TError ResponseError
			{
				get
				{
					AssertRequestRun();
					return error;
				}
			}

			public string RawResponse
			{
				get
				{
					AssertRequestRun();
					return rawResponse;
				}
			}

			/// <summary>
			/// Success and error bodies are both JSON; any exception other than a WebException that
			/// carries a response, such as a DNS or connect failure, propagates, and Response and
			/// RawResponse stay inaccessible afterwards.
			/// </summary>
			public bool Run()
			{
				try
				{
					// This local response shadows the field only inside the using block; the
					// assignment after the block writes the field.
					using (WebResponse response = request.GetResponse())
					{
						using (var reader = new StreamReader(response.GetResponseStream()))
						{
							rawResponse = reader.ReadToEnd();
						}
					}

					// If deserializing throws, the exception propagates and requestRun stays
					// false, so the result properties keep throwing.
					error = null;
					response = JsonConvert.DeserializeObject<TResponse>(rawResponse);
					requestRun = true;
					return true;
				}
				catch (WebException e) when (e.Response != null)
				{
					rawResponse = new StreamReader(e.Response.GetResponseStream()).ReadToEnd();
					error = JsonConvert.DeserializeObject<TError>(rawResponse);
					response = null;
					requestRun = true;
					return false;
				}
			}
		}

		public class RequestPost<TRequest, TResponse, TError> : RequestBase<TRequest, TResponse, TError>
			where TRequest : IRequestPost
			where TResponse : class
			where TError : class
		{
			public RequestPost(string BaseURL, TRequest body) : this(BaseURL, body, WebRequestMethods.Http.Post)
			{
			}

			/// <summary>
			/// The body is serialized indented with null properties omitted and written to the
			/// request stream here, so it is already sent before Run is called; for example, a
			/// property left null never appears in the JSON.
			/// </summary>
			internal RequestPost(string BaseURL, TRequest body, string method) : base(BaseURL, body, method)
			{
				string jsonBody = JsonConvert.SerializeObject(body, Formatting.Indented, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

				using (var streamWriter = request.GetRequestStream())
				using (var writer = new StreamWriter(streamWriter))
					writer.Write(jsonBody);
			}
		}

		public class RequestAuthPost<TRequest, TResponse, TError> : RequestPost<TRequest, TResponse, TError>
			where TRequest : IRequestAuthPost
			where TResponse : class
			where TError : class
		{
			public RequestAuthPost(string BaseURL, TRequest body) : this(BaseURL, body, WebRequestMethods.Http.Post)
			{
			}

			internal RequestAuthPost(string BaseURL, TRequest body, string method) : base(BaseURL, body, method)
			{
				// The header value is Bearer followed by a space and the body's token; for
				// example, a token abc gives Authorization: Bearer abc.
				request.Headers.Add("Authorization: Bearer " + body.AuthBearerToken);
			}
		}
		/// <summary>
		/// PATCH reuses the POST body-writing path; only the method string differs.
		/// </summary>
		public class RequestPatch<TRequest, TResponse, TError> : RequestPost<TRequest, TResponse, TError>
			where TRequest : IRequestPatch
			where TResponse : class
			where TError : class
		{
			public RequestPatch(string BaseURL, TRequest body) : base(BaseURL, body, "PATCH")
			{
			}
		}

		/// <summary>
		/// Inherits both the JSON body and the bearer header, with PATCH as the verb.
		/// </summary>
		public class RequestAuthPatch<TRequest, TResponse, TError> : RequestAuthPost<TRequest, TResponse, TError>
			where TRequest : IRequestAuthPatch
			where TResponse : class
			where TError : class
		{
			public RequestAuthPatch(string BaseURL, TRequest body) : base(BaseURL, body, "PATCH")
			{
			}
		}

		/// <summary>
		/// GET derives from RequestBase directly and writes no body, so only the URL carries
		/// request data.
		/// </summary>
		public class RequestGet<TRequest, TResponse, TError> : RequestBase<TRequest, TResponse, TError>
			where TRequest : IRequestGet
			where TResponse : class
			where TError : class
		{
			public RequestGet(string BaseURL, TRequest body) : base(BaseURL, body, WebRequestMethods.Http.Get)
			{
			}
		}

		public class RequestAuthGet<TRequest, TResponse, TError> : RequestBase<TRequest, TResponse, TError>
			where TRequest : IRequestAuthGet
			where TResponse : class
			where TError : class
		{
			public RequestAuthGet(string BaseURL, TRequest body) : base(BaseURL, body, WebRequestMethods.Http.Get)
			{
				request.Headers.Add("Authorization: Bearer " + body.AuthBearerToken);
			}
		}

		/// <summary>
		/// Immutable result of one call, in which exactly one of ResponseError and ResponseSuccess
		/// is non-null, as enforced by the constructor.
		/// </summary>
		public class Response<TSuccess, TError>
		{
			public readonly string RawResponse;
			public readonly TError ResponseError;
			public readonly TSuccess ResponseSuccess;
			public readonly bool Successful;

			public Response(string rawResponse, TError responseError, TSuccess responseSuccess)
			{
				RawResponse = rawResponse;
				ResponseError = responseError;
				ResponseSuccess = responseSuccess;

				var noError = ResponseError == null;
				var noSuccess = ResponseSuccess == null;

				// Will throw if not exclusively either a success or an error
				if (noError == noSuccess)
					throw new Exception("Response must have either a Success or Error member - not both, and not neither");

				// successful when there is no error
				Successful = noError;
			}
		}

		public interface IRequestBase
		{
			/// <summary>
			/// Marked JsonIgnore because this value builds the URL rather than being part of the
			/// body.
			/// </summary>
			[JsonIgnore] string RequestURL { get; }
		}

		public interface IRequestAuthBase : IRequestBase
		{
			/// <summary>
			/// Marked JsonIgnore because the token goes into the Authorization header rather than
			/// the JSON body.
			/// </summary>
			[JsonIgnore] string AuthBearerToken { get; }
		}
	}
}
