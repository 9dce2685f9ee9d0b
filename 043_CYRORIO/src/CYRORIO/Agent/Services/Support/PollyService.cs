/*
 * Builds Polly policies from the configured retry and circuit-breaker settings and uses them in
 * two ways. For HTTP clients, ConfigureHttpClient adds a retry handler and a circuit breaker
 * chosen per URL pattern. For any async delegate, DoActionAsync and DoFuncAsync run it under a
 * cached policy per caller-given key: a fallback that catches everything, an optional retry, and a
 * circuit breaker. In both paths, retry delays grow as a power of the configured initial sleep.
 */
using System.Collections.Concurrent;
using System.Net.Sockets;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Polly;
using Polly.Extensions.Http;
using CYRORIO.Agent.Options;
using System.Net;
using System.Security.Cryptography;
using System.Web;
using Microsoft.Extensions.DependencyInjection;
using Polly.Timeout;

namespace CYRORIO.Agent.Services.Support;

public sealed class PollyService : IPollyService
{
    private readonly PollyOptions _pollyOptions;
    private readonly ILogger<PollyService>? _log;
    /// <summary>
    /// The first call for a key fixes its policy, so useRetry and retryCount passed by later calls
    /// with the same key are ignored.
    /// </summary>
    private readonly ConcurrentDictionary<string, IAsyncPolicy> _policyCache = new();

    public PollyService(IOptions<PollyOptions> pollyOptions, ILoggerFactory? loggerFactory)
    {
        this._pollyOptions = pollyOptions.Value;
        this._log = loggerFactory?.CreateLogger<PollyService>();
    }

    /// <summary>
    /// The handler added first is outermost, so each retry attempt passes through the per-pattern
    /// breaker and is counted by it.
    /// </summary>
    public static void ConfigureHttpClient(IHttpClientBuilder builder, PollyOptions options)
    {
        var readyPolicies = new ConcurrentDictionary<string, IAsyncPolicy<HttpResponseMessage>>();
        _ =
            builder.SetHandlerLifetime(TimeSpan.FromMinutes(5))
                .AddPolicyHandler(
                    CreateHttpRetryPolicy(options)
                )
                .AddPolicyHandler(
                    (req) =>
                    {
                        string policyKey = string.Join("/", HttpUtility.UrlDecode(req.RequestUri!.AbsoluteUri).Split("/",
                            StringSplitOptions.None).Select((s) =>
                        {
                            if (Guid.TryParse(s, out _))
                                return "{GUID}";
                            if (long.TryParse(s, out _))
                                return "{number}";
                            return s;
                        }));
                        return readyPolicies.GetOrAdd(policyKey, (pk) => CreateHttpCircuitBreaker(options));
                    }
                );
    }

    public void ConfigureHttpClient(IHttpClientBuilder builder)
    {
        ConfigureHttpClient(builder, this._pollyOptions);
    }

    public async Task DoActionAsync(string policyKey, Func<Task> action, bool useRetry = false, int? retryCount = null)
    {
        IAsyncPolicy policy =
            this._policyCache.GetOrAdd(policyKey, _ =>
                CreateCommonPolicy(useRetry, retryCount, useCircuitBreaker: true));
        await policy.ExecuteAsync(action);
    }

    /// <summary>As DoActionAsync; a failure handled by the policy gives default.</summary>
    public async Task<T> DoFuncAsync<T>(string policyKey, Func<Task<T>> action, bool useRetry = false, int? retryCount = null)
    {
        T result = default;
        await DoActionAsync(policyKey, async () => result = await action(), useRetry, retryCount);
        return result;
    }

    private static IAsyncPolicy<HttpResponseMessage> CreateHttpCircuitBreaker(PollyOptions options)
    {
        // Transient errors here are network failures, 5xx and 408 responses; 429 is added to them.
        return HttpPolicyExtensions
            .HandleTransientHttpError()
            .OrResult(result => result.StatusCode == HttpStatusCode.TooManyRequests)
            .AdvancedCircuitBreakerAsync(failureThreshold: options.CircuitBreaker.FailureThreshold,
                samplingDuration: TimeSpan.FromSeconds(options.CircuitBreaker.SamplingDurationInSeconds),
                minimumThroughput: options.CircuitBreaker.MinimumThroughput,
                durationOfBreak: TimeSpan.FromSeconds(options.CircuitBreaker.DurationOfBreakInSeconds));
    }

    private static IAsyncPolicy<HttpResponseMessage> CreateHttpRetryPolicy(PollyOptions options)
    {
        // The wait is InitialSleepInSeconds raised to the attempt number. With 2, the waits are 2,
        // 4 and 8 s; with 1, every wait is 1 s. 404 responses are retried as well.
        var x = options.Retry.InitialSleepInSeconds;
        return HttpPolicyExtensions
            .HandleTransientHttpError()
            .OrResult(result => result.StatusCode == HttpStatusCode.NotFound)
            .WaitAndRetryAsync(retryCount: options.Retry.Count,
                sleepDurationProvider: (attempt) => TimeSpan.FromSeconds(Math.Pow(x, attempt)));
    }

    private IAsyncPolicy CreateCommonPolicy(bool useRetry, int? retryCount, bool useCircuitBreaker)
    {
        // The fallback is outermost, so any exception, including an open-circuit rejection or the
        // final retry's failure, is swallowed and the call completes normally. Because retry wraps
        // the breaker, every attempt is counted by the breaker.
        return Policy.WrapAsync(
            Policy
                .Handle<Exception>()
                .FallbackAsync((_) => Task.CompletedTask),
            useRetry ? CreateRetryPolicy(this._pollyOptions, retryCount) : Policy.NoOpAsync(),
            useCircuitBreaker ? CreateCircuitBreaker(this._pollyOptions) : Policy.NoOpAsync());
    }

    private static IAsyncPolicy CreateRetryPolicy(
        PollyOptions options,
        int? retryCount = null)
    {
        var x = options.Retry.InitialSleepInSeconds;
        PolicyBuilder pb = Policy
            .Handle<Exception>();
        
        // A non-null retryCount replaces the configured count.
        return pb.WaitAndRetryAsync(
            retryCount: retryCount ?? options.Retry.Count,
            sleepDurationProvider: (attempt) => TimeSpan.FromSeconds(Math.Pow(x, attempt)));
    }

    private static IAsyncPolicy CreateCircuitBreaker(PollyOptions options)
    {
        return
            Policy
                .Handle<Exception>()
                .AdvancedCircuitBreakerAsync(
                    failureThreshold: options.CircuitBreaker.FailureThreshold,
                    samplingDuration: TimeSpan.FromSeconds(options.CircuitBreaker.SamplingDurationInSeconds),
                    minimumThroughput: options.CircuitBreaker.MinimumThroughput,
                    durationOfBreak: TimeSpan.FromSeconds(options.CircuitBreaker.DurationOfBreakInSeconds));
    }
}
