/*
 * Sends an HTTP request built by a caller-supplied delegate and sends it again while each failure
 * is classed as retryable. ExecuteAsync builds a new message for each attempt. It classifies the
 * status code or the thrown exception through RetryStrategyFromHttpResponse, then passes the wait
 * to a RetryController that it keeps for as long as the chosen strategy keeps matching. The URL
 * and retry reason of each attempt are held in the shared context field, which HandleBeforeRetry
 * reads to wrap controller events for OnBeforeRetry subscribers. When retrying stops, the last
 * response is returned or the last exception is rethrown.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;

namespace CYRORIO.Utils.Helpers;

public class HttpRetryableRequest(
    IHttpClientFactory httpClientFactory,
    HttpRetryableRequest.GenerateRequestMessageDelegate generateRequestMessage,
    RetryStrategy? forceRetryStrategy = null)
{
    public delegate void RetryEventHandler(RetryEventArgs e);

    public delegate HttpRequestMessage GenerateRequestMessageDelegate();

    /// <summary>
    /// Public field, invoked through HandleBeforeRetry before each delay, with the URL and reason
    /// of the attempt that failed.
    /// </summary>
    public RetryEventHandler? OnBeforeRetry;

    public async Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
    {
        RetryController? retryController = null;
        var httpClient = httpClientFactory.CreateClient();

        Exception? exception = null;
        HttpResponseMessage? httpResponse = null;

        while (true)
        {
            exception = null;
            httpResponse = null;

            // A new message is built on every pass, since an HttpRequestMessage that has been sent
            // cannot be sent again.
            var request = generateRequestMessage();
            // This is set before classification because GetRetryStrategy writes the retry reason
            // into it.
            context = new RetryContext
            {
                Url = request.RequestUri.AbsoluteUri
            };

            RetryStrategy? retryStrategy;
            try
            {
                httpResponse = await httpClient.SendAsync(request, cancellationToken);
                retryStrategy = GetRetryStrategy(httpResponse.StatusCode, null);
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // Only the caller's cancellation ends the loop here; the client's own timeout goes
                // on to be classified below.
                throw;
            }
            catch (Exception ex)
            {
                // OK is passed so that the status switch matches nothing, leaving the exception
                // alone to decide the strategy.
                retryStrategy = GetRetryStrategy(HttpStatusCode.OK, ex);
                exception = ex;
            }
            finally
            {
                request?.Content?.Dispose();
            }

            if (retryStrategy == null)
            {
                break;
            }

            // The controller is kept across attempts while strategies match, so its state carries
            // over; a different strategy starts a new controller.
            if (retryController is null || !retryController.Strategy.Matches(retryStrategy))
            {
                retryController = new RetryController(retryStrategy);
                retryController.OnBeforeRetry += HandleBeforeRetry;
            }

            // A false result ends the loop with whatever the last attempt left behind: a response
            // or an exception.
            if (!await retryController.RetryDelayAsync(cancellationToken))
            {
                break;
            }

            cancellationToken.ThrowIfCancellationRequested();
        }

        if (exception is not null)
        {
            throw exception;
        }

        return httpResponse;
    }

    private RetryStrategy? GetRetryStrategy(HttpStatusCode httpStatusCode, Exception? ex)
    {
        // context must already be set for this attempt; the reason is written even when it is
        // null.
        var retryStrategy = RetryStrategyFromHttpResponse(httpStatusCode, ex, out context!.RetryReason);
        // The forced strategy only replaces a result that is already retryable, so it never makes
        // a non-retryable result retry.
        if (retryStrategy != null && forceRetryStrategy != null)
        {
            retryStrategy = forceRetryStrategy;
        }

        return retryStrategy;
    }

    public static RetryStrategy? RetryStrategyFromHttpResponse(HttpStatusCode httpStatusCode, Exception? ex, out string? retryReason)
    {
        retryReason = null;

        // Example: 503 is not listed, so with no exception this returns null and the response is
        // handed back as it is.
        switch (httpStatusCode)
        {
            case HttpStatusCode.InternalServerError:
            case HttpStatusCode.BadGateway:
            case HttpStatusCode.GatewayTimeout:
                retryReason = $"HTTP status code: {httpStatusCode}";
                return CreateDefaultRetryStrategy();
        }

        if (ex is null)
        {
            return null;
        }

        // Exceptions that HttpHelper cannot turn into a WebException are not retried.
        var webException = HttpHelper.ToWebException(ex);
        if (webException is null)
        {
            return null;
        }

        switch (webException.Status)
        {
            case WebExceptionStatus.NameResolutionFailure:
            case WebExceptionStatus.ConnectFailure:
            case WebExceptionStatus.ReceiveFailure:
            case WebExceptionStatus.SendFailure:
            case WebExceptionStatus.ConnectionClosed:
            case WebExceptionStatus.KeepAliveFailure:
            case WebExceptionStatus.Pending:
            case WebExceptionStatus.Timeout:
                retryReason = $"Web exception status: {webException.Status}";
                return CreateDefaultRetryStrategy();
        }

        return null;
    }

    private static RetryStrategy CreateRetryStrategyWithForce()
    {
        return new RetryStrategy(
            0,
            TimeSpan.FromHours(4),
            60000, //1 minute

            false);
    }

    private static RetryStrategy CreateDefaultRetryStrategy()
    {
        return new RetryStrategy(
            0,
            TimeSpan.FromMinutes(15),
            5000, //5 seconds
            false);
    }

    /// <summary>
    /// Each get builds a new instance with Enabled set to false.
    /// </summary>
    public static RetryStrategy DisabledRetryStrategy
    {
        get
        {
            return new RetryStrategy(
                        0,
                        TimeSpan.Zero,
                        0,
                        false)
            {
                Enabled = false
            };
        }
    }

    private void HandleBeforeRetry(RetryController.RetryEventArgs args)
    {
        // Reads context, so the URL and reason are those of the attempt that led to this retry.
        OnBeforeRetry?.Invoke(new RetryEventArgs(context!.Url, context.RetryReason, args));
    }

    private readonly IHttpClientFactory httpClientFactory = httpClientFactory;
    private readonly GenerateRequestMessageDelegate generateRequestMessage = generateRequestMessage;
    /// <summary>
    /// One context per instance, replaced on every attempt.
    /// </summary>
    private RetryContext? context;
    private readonly RetryStrategy? forceRetryStrategy = forceRetryStrategy;

    private class RetryContext
    {
        public string Url = string.Empty;
        public string? RetryReason;
    }

    public class RetryEventArgs : RetryController.RetryEventArgs
    {
        public readonly string Url;
        public readonly string? RetryReason;

        /// <summary>
        /// Only IntervalMs is carried over from the controller's args.
        /// </summary>
        public RetryEventArgs(string url, string? retryReason, RetryController.RetryEventArgs args) : base(args.IntervalMs)
        {
            Url = url;
            RetryReason = retryReason;
        }

        public string FormatForLogging()
        {
            return $"Retry [{Url}][{RetryReason}][{FormatInterval()}]";
        }
    }
}
