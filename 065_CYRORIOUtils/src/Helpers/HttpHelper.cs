/*
 * Turns HTTP calls made through HttpClient into exceptions on failure and into Newtonsoft.Json
 * objects on success. Each IHttpClientFactory overload creates a named client, disposes it
 * afterwards, and delegates to the matching HttpClient overload. That overload sends the request,
 * passes the response to RethrowExceptionAsync, and only then reads or deserializes the body.
 * RethrowExceptionAsync tries a problem-details body first, then status codes that
 * ProblemKnownType defines, then a plain Exception. The class holds no state; the last two methods
 * flatten or map transport exceptions on their own.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using CYRORIO.Utils.Exceptions;
using CYRORIO.Utils.Extensions;
using CYRORIO.Utils.Models;
using Newtonsoft.Json;

namespace CYRORIO.Utils.Helpers;

public static class HttpHelper
{
    #region Response

    /// <summary>
    /// Returns normally only for 2xx responses. Otherwise it throws, choosing the first source that
    /// gives enough information: parsed problem details, then a known status code, then the raw
    /// status and reason phrase.
    /// </summary>
    public static async Task RethrowExceptionAsync(HttpResponseMessage response, CancellationToken cancellationToken = default)
    {
        if (response.IsSuccessStatusCode)
        {
            return;
        }

        var problemDetails = await HttpHelper.GetProblemDetailsAsync(response);
        if(problemDetails is not null && problemDetails.Length > 0)
        {
            var problemDetail = problemDetails[0];
            // Only the first entry is used, and only if it has a non-blank Title; otherwise
            // control falls through to the status-code handling below.
            if (problemDetail is not null && !string.IsNullOrWhiteSpace(problemDetail.Title))
            {
                throw problemDetail.CreateProblemException();
            }
        }

        var statusCode = response.StatusCode;
        var statusCodeInt = (int)response.StatusCode;
        // The numeric status is checked against the values of ProblemKnownType; if 404 were a
        // member, a 404 response would become a ProblemException whose kind is that member.
        if (Enum.IsDefined(typeof(ProblemKnownType), statusCodeInt))
        {
            // Known codes other than 401 and 400 get an empty details string.
            var details = string.Empty;
            if (statusCodeInt == 401)
            {
                // For 401 the details carry the server's authentication challenge, which is null
                // when the header is absent.
                details = WwwAuthenticateHeader(response);
            }

            if (statusCodeInt == 400)
            {
                details = await ReadKVPs(response, cancellationToken);
            }
            throw new ProblemException(statusCodeInt, string.Empty, response.ReasonPhrase, details, null, null, ProblemPriority.Minor, (ProblemKnownType)statusCodeInt, null, null, null);
        }
        else
        {
            // Unknown codes end up here as a plain Exception whose message combines the enum name
            // of the status with the reason phrase.
            var reasonPharse = response.ReasonPhrase;
            // The reason phrase is dropped when, with its spaces removed, it equals the enum name:
            // NotFound with "Not Found" gives "NotFound". ServiceUnavailable with "Down for
            // maintenance" gives "ServiceUnavailable: Down for maintenance", and a blank phrase
            // leaves a trailing ": ".
            if (!string.IsNullOrWhiteSpace(reasonPharse) && reasonPharse.Replace(" ", "") == statusCode.ToString())
            {
                reasonPharse = $"{response.StatusCode}";
            }
            else
            {
                reasonPharse = $"{response.StatusCode}: {reasonPharse}";
            }
            
            throw new Exception(reasonPharse);
        }
    }

    /// <summary>
    /// Returns the first WWW-Authenticate challenge as text, or null when the response has none.
    /// </summary>
    private static string? WwwAuthenticateHeader(HttpResponseMessage response)
    {
        var wwwAuthenticate = response.Headers.WwwAuthenticate?.FirstOrDefault();
        return wwwAuthenticate?.ToString();
    }

    /// <summary>
    /// Builds the details text for a 400 response. An error-code body becomes ErrorData.ToString(),
    /// a brace-delimited body is returned verbatim, and anything else, including an empty body,
    /// gives null.
    /// </summary>
    private static async Task<string?> ReadKVPs(HttpResponseMessage response, CancellationToken cancellationToken = default)
    {
        var responseContent = await response.Content.ReadAsStringAsync(cancellationToken);
        if (string.IsNullOrWhiteSpace(responseContent))
        {
            return null;
        }

        // A parse failure here is swallowed, so a body that names errorCode but does not fit
        // ErrorData still reaches the brace check below.
        if (responseContent.ContainsIgnoreCase("\"errorCode\":"))
        {
            try
            {
                var errorData = JsonConvert.DeserializeObject<ErrorData?>(responseContent);
                return errorData?.ToString();
            }
            catch
            {
            }
        }

        // Only a trimmed-free text check: "{}" is returned as is, while " {}" with a leading space
        // or a JSON array gives null.
        if (responseContent.StartsWith("{") && responseContent.EndsWith("}"))
        {
            return responseContent;
        }
        return null;
    }

    /// <summary>
    /// Returns null when the body is empty, has no title key, or cannot be parsed, so that callers
    /// can fall back to status handling. A body with an errors key is read as a wrapper and its
    /// Errors array returned; any other titled body becomes a one-element array.
    /// </summary>
    public static async Task<CustomProblemDetails[]?> GetProblemDetailsAsync(HttpResponseMessage response)
    {
        try
        {
            // This read takes no cancellation token, unlike the other reads in this class.
            var responseContent = await response.Content.ReadAsStringAsync();
            if (string.IsNullOrWhiteSpace(responseContent))
            {
                return null;
            }
            if (!responseContent.ContainsIgnoreCase("\"title\":"))
            {
                return null;
            }
            var containsErrors = responseContent.ContainsIgnoreCase("\"errors\":");
            if (containsErrors)
            {
                try
                {
                    var customProblemErrors = JsonConvert.DeserializeObject<CustomProblemErrors?>(responseContent);
                    // Once the wrapper parses, its Errors array is returned even if that array is
                    // null; the single-object parse below is then not tried.
                    if (customProblemErrors != null)
                    {
                        return customProblemErrors.Errors;
                    }
                }
                catch
                {
                }
            }
            try
            {
                var customProblemDetails = JsonConvert.DeserializeObject<CustomProblemDetails>(responseContent);
                // If deserialization yields null, the array holds one null entry, which
                // RethrowExceptionAsync tests for before use.
                return new[]
                {
                    customProblemDetails
                };
            }
            catch
            {
            }
        }
        catch
        {
        }
        // Reached when reading or the last parse threw, since every exception in this method is
        // swallowed.
        return null;
    }

    #endregion

    #region GET

    /// <summary>
    /// The client lives only for this call; the using declaration disposes it once the delegated
    /// request completes.
    /// </summary>
    public static async Task<string> GetAsync(IHttpClientFactory factory, string clientName, string endpoint, CancellationToken cancellationToken = default)
    {
        using var client = factory.CreateClient(clientName);
        return await GetAsync(client, endpoint, cancellationToken);
    }
    
    public static async Task<string> GetAsync(HttpClient client, string endpoint, CancellationToken cancellationToken = default)
    {
        // The response is disposed when the method returns, so the body must be read here after
        // the status check.
        using var response = await client.GetAsync(endpoint, cancellationToken);
        await RethrowExceptionAsync(response, cancellationToken);
        return await response.Content.ReadAsStringAsync(cancellationToken);
    }

    public static async Task<T0?> GetAsync<T0>(IHttpClientFactory factory, string clientName, string endpoint, 
        CancellationToken cancellationToken = default)
    {
        using var client = factory.CreateClient(clientName);
        return await GetAsync<T0>(client, endpoint, cancellationToken);
    }
    
    public static async Task<T0?> GetAsync<T0>(HttpClient client, string endpoint, 
        CancellationToken cancellationToken = default)
    {
        var json = await GetAsync(client, endpoint, cancellationToken);
        // The body is read as text by the string overload, which has already thrown for
        // non-success codes, and is then deserialized into T0.
        return JsonConvert.DeserializeObject<T0>(json);
    }

    #endregion

    #region PUT

    public static async Task PutAsync(IHttpClientFactory factory, string clientName, string endpoint, HttpContent? content = default, CancellationToken cancellationToken = default)
    {
        using var client = factory.CreateClient(clientName);
        await PutAsync(client, endpoint, content, cancellationToken);
    }

    public static async Task PutAsync(HttpClient client, string endpoint, HttpContent? content = default, CancellationToken cancellationToken = default)
    {
        // A null content sends the PUT with no body; there is no response body to read.
        using var response = await client.PutAsync(endpoint, content, cancellationToken);
        await RethrowExceptionAsync(response, cancellationToken);
    }
    
    public static async Task<T1?> PutAsync<T0, T1>(IHttpClientFactory factory, string clientName, string endpoint, T0? content, CancellationToken cancellationToken = default)
    {
        using var client = factory.CreateClient(clientName);
        return await PutAsync<T0, T1>(client, endpoint, content, cancellationToken);
    }

    public static async Task<T1?> PutAsync<T0, T1>(HttpClient client, string endpoint, T0 content, CancellationToken cancellationToken = default)
    {
        // The object is serialized with Newtonsoft.Json defaults, so a null content goes out as
        // the JSON literal null.
        using var requestContent = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");
        using var response = await client.PutAsync(endpoint, requestContent, cancellationToken);
        await RethrowExceptionAsync(response, cancellationToken);
        var json = await response.Content.ReadAsStringAsync(cancellationToken);
        return JsonConvert.DeserializeObject<T1>(json);
    }
    
    public static async Task PutAsync<T0>(IHttpClientFactory factory, string clientName, string endpoint, T0? content, CancellationToken cancellationToken = default)
    {
        using var client = factory.CreateClient(clientName);
        // Type inference resolves this call to the generic JSON overload, because an unconstrained
        // T0 does not convert to HttpContent.
        await PutAsync(client, endpoint, content, cancellationToken);
    }

    public static async Task PutAsync<T0>(HttpClient client, string endpoint, T0 content, CancellationToken cancellationToken = default)
    {
        using var requestContent = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");
        using var response = await client.PutAsync(endpoint, requestContent, cancellationToken);
        // The response body is ignored; only the status is checked.
        await RethrowExceptionAsync(response, cancellationToken);
    }

    #endregion

    #region POST

    public static async Task PostAsync(IHttpClientFactory factory, string clientName, string endpoint, HttpContent? content = default, CancellationToken cancellationToken = default)
    {
        using var client = factory.CreateClient(clientName);
        await PostAsync(client, endpoint, content, cancellationToken);
    }

    public static async Task PostAsync(HttpClient client, string endpoint, HttpContent? content = default, CancellationToken cancellationToken = default)
    {
        using var response = await client.PostAsync(endpoint, content, cancellationToken);
        await RethrowExceptionAsync(response, cancellationToken);
    }
    
    public static async Task<T1?> PostAsync<T0, T1>(IHttpClientFactory factory, string clientName, string endpoint, T0? content, CancellationToken cancellationToken = default)
    {
        using var client = factory.CreateClient(clientName);
        return await PostAsync<T0, T1>(client, endpoint, content, cancellationToken);
    }

    public static async Task<T1?> PostAsync<T0, T1>(HttpClient client, string endpoint, T0 content, CancellationToken cancellationToken = default)
    {
        // The same serialize, send, check and deserialize sequence as the PUT overload returning
        // T1.
        using var requestContent = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");
        using var response = await client.PostAsync(endpoint, requestContent, cancellationToken);
        await RethrowExceptionAsync(response, cancellationToken);
        var json = await response.Content.ReadAsStringAsync(cancellationToken);
        return JsonConvert.DeserializeObject<T1>(json);
    }

    public static async Task PostAsync<T0>(IHttpClientFactory factory, string clientName, string endpoint, T0? content, CancellationToken cancellationToken = default)
    {
        using var client = factory.CreateClient(clientName);
        // Type arguments are given explicitly here, which keeps the call on the JSON-serializing
        // overload.
        await PostAsync<T0>(client, endpoint, content, cancellationToken);
    }

    public static async Task PostAsync<T0>(HttpClient client, string endpoint, T0 content, CancellationToken cancellationToken = default)
    {
        using var requestContent = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");
        using var response = await client.PostAsync(endpoint, requestContent, cancellationToken);
        await RethrowExceptionAsync(response, cancellationToken);
    }
    
    public static async Task<T0?> PostAsync<T0>(IHttpClientFactory factory, string clientName, string endpoint, byte[]? content, CancellationToken cancellationToken = default)
    {
        using var client = factory.CreateClient(clientName);
        return await PostAsync<T0>(client, endpoint, content, cancellationToken);
    }
    
    public static async Task<T0?> PostAsync<T0>(HttpClient client, string endpoint, byte[]? content, CancellationToken cancellationToken = default)
    {
        // The bytes go out unchanged under a JSON content type; they are not serialized a second
        // time.
        using var requestContent = new ByteArrayContent(content);
        requestContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
        using var response = await client.PostAsync(endpoint, requestContent, cancellationToken);
        await RethrowExceptionAsync(response, cancellationToken);
        var json = await response.Content.ReadAsStringAsync(cancellationToken);
        return JsonConvert.DeserializeObject<T0>(json);
    }
    
    public static async Task<T0?> PostAsync<T0>(IHttpClientFactory factory, string clientName, string endpoint, string? name, IFormFile? formFile, CancellationToken cancellationToken = default)
    {
        using var client = factory.CreateClient(clientName);
        return await PostAsync<T0>(client, endpoint, name, formFile, cancellationToken);
    }
    
    public static async Task<T0?> PostAsync<T0>(HttpClient client, string endpoint, string? name, IFormFile? formFile, CancellationToken cancellationToken = default)
    {
        // The uploaded file's stream is wrapped as a single form-data part named by name and
        // carrying the file's own name.
        using var stream = new StreamContent(formFile.OpenReadStream());
        using var content = new MultipartFormDataContent();
        content.Add(stream, name, formFile.FileName);
        // The outer multipart content is also given a form-data disposition with the same name and
        // file name, on top of the part's own one.
        content.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
        {
            Name = name,
            FileName = formFile.FileName
        };
        using var response = await client.PostAsync(endpoint, content, cancellationToken);
        await RethrowExceptionAsync(response, cancellationToken);
        var json = await response.Content.ReadAsStringAsync(cancellationToken);
        return JsonConvert.DeserializeObject<T0>(json);
    }

    #endregion

    #region DELETE

    public static async Task DeleteAsync(IHttpClientFactory factory, string clientName, string endpoint, CancellationToken cancellationToken = default)
    {
        using var client = factory.CreateClient(clientName);
        await DeleteAsync(client, endpoint, cancellationToken);
    }
    
    public static async Task DeleteAsync(HttpClient client, string endpoint, CancellationToken cancellationToken = default)
    {
        using var response = await client.DeleteAsync(endpoint, cancellationToken);
        await RethrowExceptionAsync(response, cancellationToken);
    }

    #endregion

    /// <summary>
    /// Appends one level of inner-exception message: outer "A" with inner "B" gives "A: B". Deeper
    /// inner exceptions and empty inner messages are left out.
    /// </summary>
    public static string FormatHttpException(HttpRequestException ex)
    {
        var errorMessage = ex.Message;
        if (ex.InnerException is not null && !string.IsNullOrEmpty(ex.InnerException.Message))
        {
            errorMessage += ": " + ex.InnerException.Message;
        }
        return errorMessage;
    }

    /// <summary>
    /// Maps an exception to a WebException, or returns null when none can be found. The branches
    /// are tested in order, so an HttpRequestException yields its inner WebException or null even
    /// if something else is nested deeper.
    /// </summary>
    public static WebException? ToWebException(Exception ex)
    {
        WebException? webException = null;
        if (ex is HttpRequestException)
        {
            webException = ex.InnerException as WebException;
        }
        else if (ex is WebException exception)
        {
            webException = exception;
        }
        else if (ex is TaskCanceledException { InnerException: TimeoutException })
        {
            // HttpClient reports its own request timeout as a cancellation around a TimeoutException.
            webException = new WebException(ex.Message, ex, WebExceptionStatus.Timeout, null);
        }
        else if (ex is AggregateException)
        {
            var agg = ex as AggregateException;
            // Only the direct inner exceptions are scanned, not nested aggregates, and the first
            // WebException found wins.
            foreach (var i in agg.InnerExceptions)
            {
                if (i is WebException)
                {
                    webException = i as WebException;
                    break;
                }
            }
        }
        return webException;
    }
}
