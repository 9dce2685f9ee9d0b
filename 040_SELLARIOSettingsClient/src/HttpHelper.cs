/*
 * Sends GET, PUT, POST and DELETE requests through a caller-supplied HttpClient, optionally with a
 * bearer Authorization header, and returns the response body as a string or as an object
 * deserialized by Json.NET. Each request method builds its message with CreateRequest, sends it,
 * and awaits RethrowException before reading the body, so a non-success status surfaces as a
 * SettingsClientException rather than as a result. RethrowException uses ParseError to read the
 * error body and builds the message from its title and detail, falling back to the status code and
 * reason phrase. The generic overloads serialize the payload as UTF-8 JSON. The class holds no
 * state between calls.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SELLARIO.Settings.Models.Exceptions;
using System.Net;

namespace SELLARIO.Settings.Client
{
	static class HttpHelper
	{
		#region Helper Functions
		/// <summary>
		/// Returns without effect for success statuses; for any other status it always throws. A
		/// body with Title "Not found." and Detail "No key" gives the message "Not found. No key",
		/// and a body with only Detail gives just that detail.
		/// </summary>
		public static async Task RethrowException(HttpResponseMessage response)
		{
			//---make sure this response indicates success, otherwise we do not care about the details - it is up to the caller to assess details
			if (response.IsSuccessStatusCode)
				return;

			var statusCode = response.StatusCode;

			//---see if there are error details
			var content = await response.Content.ReadAsStringAsync();
			// The body may be empty or not JSON, and ParseError then returns null, so the code
			// stays 0 and the message comes from the status line below.
			var error = ParseError(content);

			//---get error details
			var errorMessage = string.Empty;
			var errorCode = 0;

			if (error != null)
			{
				// This is the service's own error code from the body; the HTTP status travels
				// separately as the exception's third argument.
				errorCode = error.Code;

				if (!string.IsNullOrWhiteSpace(error.Title))
				{
					if (string.IsNullOrWhiteSpace(error.Detail))
						errorMessage = error.Title;
					else
						errorMessage = error.Title.TrimEnd('.') + ". " + error.Detail;
				}
				else
					errorMessage = error.Detail;
			}

			//---still no error message available
			if (string.IsNullOrWhiteSpace(errorMessage))
			{
				// For status NotFound with reason "Not Found", removing the spaces gives
				// "NotFound", which matches the enum name, so the message is just "NotFound". A
				// reason of "Missing" gives "NotFound|Missing", and a null reason gives
				// "NotFound|".
				errorMessage = response.ReasonPhrase;

				//---determine whether this should replace the original code/message
				if ((!(string.IsNullOrWhiteSpace(errorMessage))) && ((errorMessage.Replace(" ", "") == statusCode.ToString())))
					errorMessage = string.Format("{0}", response.StatusCode);
				else
					errorMessage = string.Format("{0}|{1}", response.StatusCode, errorMessage);
			}

			throw new SettingsClientException(errorCode, errorMessage, statusCode);
		}
		#endregion







		/// <summary>
		/// Returns the raw body text; the generic overload below deserializes this same string.
		/// </summary>
		public static async Task<string> GetAsync(HttpClient client, string endpoint, string accessToken = null, CancellationToken cancellationToken = default)
		{
			var request = CreateRequest(HttpMethod.Get, endpoint, accessToken, null);
			var response = await client.SendAsync(request, cancellationToken);

			await RethrowException(response);

			return await response.Content.ReadAsStringAsync();
		}

		public static async Task<T> GetAsync<T>(HttpClient client, string endpoint, string accessToken = null, CancellationToken cancellationToken = default)
		{
			var result = await GetAsync(client, endpoint, accessToken, cancellationToken);
			return JsonConvert.DeserializeObject<T>(result);
		}

		/// <summary>
		/// The given content becomes the request's content, and disposing the request also disposes
		/// it, so the caller cannot reuse it after this call.
		/// </summary>
		public static async Task PutAsync(HttpClient client, string endpoint, HttpContent content = null, string accessToken = null, CancellationToken cancellationToken = default)
		{
			using (var request = CreateRequest(HttpMethod.Put, endpoint, accessToken, content))
			{
				using (var response = await client.SendAsync(request, cancellationToken))
				{
					await RethrowException(response);
				}
			}
		}

		/// <summary>
		/// The payload is serialized to JSON and sent with the content type application/json; the
		/// response body is ignored.
		/// </summary>
		public static async Task PutAsync<T>(HttpClient client, string endpoint, T content, string accessToken = null, CancellationToken cancellationToken = default)
		{
			using (var httpContent = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json"))
			{
				using (var request = CreateRequest(HttpMethod.Put, endpoint, accessToken, httpContent))
				{
					using (var response = await client.SendAsync(request, cancellationToken))
					{
						await RethrowException(response);
					}
				}
			}
		}

		/// <summary>
		/// Like the PUT above, but the success body is deserialized into TResult.
		/// </summary>
		public static async Task<TResult> PutAsync<T, TResult>(HttpClient client, string endpoint, T content, string accessToken = null, CancellationToken cancellationToken = default)
		{
			using (var httpContent = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json"))
			{
				using (var request = CreateRequest(HttpMethod.Put, endpoint, accessToken, httpContent))
				{
					using (var response = await client.SendAsync(request, cancellationToken))
					{
						await RethrowException(response);
						return JsonConvert.DeserializeObject<TResult>(await response.Content.ReadAsStringAsync());
					}
				}
			}
		}

		/// <summary>
		/// Takes pre-built content, unlike the generic overloads that serialize a payload
		/// themselves.
		/// </summary>
		public static async Task<TResult> PostAsync<TResult>(HttpClient client, string endpoint, HttpContent content = null, string accessToken = null, CancellationToken cancellationToken = default)
		{
			using (var request = CreateRequest(HttpMethod.Post, endpoint, accessToken, content))
			{
				using (var response = await client.SendAsync(request, cancellationToken))
				{
					await RethrowException(response);

					var responseContent = await response.Content.ReadAsStringAsync();

					//---we need to special-case string responses, because the service is not converting the response into a JSON object, so it just returns raw plain text...
					//---...then we use the JsonConvert.DeserializeObject<string>(<text>) function, but because the JSON is invalid that will throw an exception...
					//---...so we must convert the text into a JSON object; this will turn the text from [this is a test result] into "this is a test result" first
					if (typeof(TResult) == typeof(string))
						responseContent = JsonConvert.SerializeObject(responseContent);

					// For types other than string, the body must be valid JSON for TResult, or
					// Json.NET throws after the request has already succeeded.
					return JsonConvert.DeserializeObject<TResult>(responseContent);
				}
			}
		}

		/// <summary>
		/// Returns the body exactly as received, with no JSON handling, so plain-text responses
		/// need no quoting step here.
		/// </summary>
		public static async Task<string> PostGetStringAsync(HttpClient client, string endpoint, HttpContent content = null, string accessToken = null, CancellationToken cancellationToken = default)
		{
			using (var request = CreateRequest(HttpMethod.Post, endpoint, accessToken, content))
			{
				using (var response = await client.SendAsync(request, cancellationToken))
				{
					await RethrowException(response);

					var responseContent = await response.Content.ReadAsStringAsync();
					return responseContent;
				}
			}
		}

		/// <summary>
		/// POST for callers that only need the status checked; the body is never read.
		/// </summary>
		public static async Task PostAsync(HttpClient client, string endpoint, HttpContent content = null, string accessToken = null, CancellationToken cancellationToken = default)
		{
			using (var request = CreateRequest(HttpMethod.Post, endpoint, accessToken, content))
			{
				using (var response = await client.SendAsync(request, cancellationToken))
				{
					await RethrowException(response);
				}
			}
		}

		/// <summary>
		/// Serializes the payload to UTF-8 JSON, and any non-success status still throws through
		/// RethrowException.
		/// </summary>
		public static async Task PostAsync<T>(HttpClient client, string endpoint, T content, string accessToken = null, CancellationToken cancellationToken = default)
		{
			using (var httpContent = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json"))
			{
				using (var request = CreateRequest(HttpMethod.Post, endpoint, accessToken, httpContent))
				{
					using (var response = await client.SendAsync(request, cancellationToken))
					{
						await RethrowException(response);
					}
				}
			}
		}

		/// <summary>
		/// Both directions go through JSON: the payload is serialized and the success body is
		/// deserialized into TResult.
		/// </summary>
		public static async Task<TResult> PostAsync<T, TResult>(HttpClient client, string endpoint, T content, string accessToken = null, CancellationToken cancellationToken = default)
		{
			using (var httpContent = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json"))
			{
				using (var request = CreateRequest(HttpMethod.Post, endpoint, accessToken, httpContent))
				{
					using (var response = await client.SendAsync(request, cancellationToken))
					{
						await RethrowException(response);

						var responseString = await response.Content.ReadAsStringAsync();
						return JsonConvert.DeserializeObject<TResult>(responseString);
					}
				}
			}
		}

		/// <summary>
		/// Sends a JSON payload but returns the body text unparsed.
		/// </summary>
		public static async Task<string> PostGetStringAsync<T>(HttpClient client, string endpoint, T content, string accessToken = null, CancellationToken cancellationToken = default)
		{
			using (var httpContent = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json"))
			{
				using (var request = CreateRequest(HttpMethod.Post, endpoint, accessToken, httpContent))
				{
					using (var response = await client.SendAsync(request, cancellationToken))
					{
						await RethrowException(response);

						var responseString = await response.Content.ReadAsStringAsync();
						return responseString;
					}
				}
			}
		}

		/// <summary>
		/// Succeeds silently on any success status; no body is read.
		/// </summary>
		public static async Task DeleteAsync(HttpClient client, string endpoint, string accessToken = null, CancellationToken cancellationToken = default)
		{
			using (var request = CreateRequest(HttpMethod.Delete, endpoint, accessToken, null))
			{
				using (var response = await client.SendAsync(request, cancellationToken))
				{
					await RethrowException(response);
				}
			}
		}

		/// <summary>
		/// Deserializes the success body of a DELETE into TResult.
		/// </summary>
		public static async Task<TResult> DeleteAsync<TResult>(HttpClient client, string endpoint, string accessToken = null, CancellationToken cancellationToken = default)
		{
			using (var request = CreateRequest(HttpMethod.Delete, endpoint, accessToken, null))
			{
				using (var response = await client.SendAsync(request, cancellationToken))
				{
					await RethrowException(response);
					return JsonConvert.DeserializeObject<TResult>(await response.Content.ReadAsStringAsync());
				}
			}
		}


		#region Helper Methods
		/// <summary>
		/// The endpoint is passed straight to HttpRequestMessage, so a relative path is resolved
		/// against the client's BaseAddress when the request is sent.
		/// </summary>
		static HttpRequestMessage CreateRequest(HttpMethod method, string endpoint, string accessToken, HttpContent content = null)
		{
			var request = new HttpRequestMessage(method, endpoint);

			//---http content
			if (content != null)
				request.Content = content;

			//---auth header
			if (!string.IsNullOrWhiteSpace(accessToken))
			{
				var token = accessToken;
				// A token such as "abc" is sent as "Bearer abc", while one already starting with
				// "Bearer" is sent unchanged; the check is case-sensitive.
				if (!token.StartsWith("Bearer"))
					token = "Bearer " + token;
				request.Headers.Add("Authorization", token);
			}

			return request;
		}

		/// <summary>
		/// Returns null for a blank body or for text Json.NET cannot read as ErrorData, so that
		/// RethrowException can still throw with the status-line message. Valid JSON that lacks
		/// these fields yields an ErrorData with defaults, that is code 0 and null strings.
		/// </summary>
		static ErrorData ParseError(string details)
		{
			if (string.IsNullOrWhiteSpace(details))
				return null;

			try
			{
				return JsonConvert.DeserializeObject<ErrorData>(details);
			}
			catch { }

			return null;
		}
		#endregion
	}
}
