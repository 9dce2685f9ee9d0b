using System.Net;
using System.Security.Cryptography;
using System.Text;
using CYRORIO.Utils.Exceptions;
using CYRORIO.Utils.Helpers;
using CYRORIO.Utils.Helpers.Zip;
using Xunit;

namespace CYRORIO.Libraries.Tests;

public class UtilsTests
{
    private sealed class Handler(Func<HttpRequestMessage, HttpResponseMessage> answer) : HttpMessageHandler, IHttpClientFactory
    {
        public int Calls;
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct) { Calls++; return Task.FromResult(answer(request)); }
        public HttpClient CreateClient(string name) => new(this, false) { BaseAddress = new Uri("http://127.0.0.1/") };
    }

    [Fact]
    public async Task RetryableRequestRetriesServerErrorsThenReturnsSuccess()
    {
        Handler handler = null;
        handler = new Handler(_ => new HttpResponseMessage(handler.Calls < 3 ? HttpStatusCode.BadGateway : HttpStatusCode.OK));
        var retries = new List<string>();
        var request = new HttpRetryableRequest(handler, () => new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1/stat"), new RetryStrategy(5, TimeSpan.Zero, 10, true));
        request.OnBeforeRetry += e => retries.Add(e.FormatForLogging());

        var response = await request.ExecuteAsync(CancellationToken.None);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(new[] { "Retry [http://127.0.0.1/stat][HTTP status code: BadGateway][0retry_seconds]", "Retry [http://127.0.0.1/stat][HTTP status code: BadGateway][0retry_seconds]" }, retries);
        Assert.Null(HttpRetryableRequest.RetryStrategyFromHttpResponse(HttpStatusCode.NotFound, null, out _));

        // the client's own timeout is retried too
        handler = new Handler(_ => handler.Calls < 2 ? throw new TaskCanceledException("timeout", new TimeoutException()) : new HttpResponseMessage(HttpStatusCode.OK));
        Assert.Equal(HttpStatusCode.OK, (await new HttpRetryableRequest(handler, () => new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1/stat"), new RetryStrategy(5, TimeSpan.Zero, 10, true)).ExecuteAsync(CancellationToken.None)).StatusCode);
    }

    [Fact]
    public async Task RetryControllerStopsAtItsCountAndDoublesInterval()
    {
        var intervals = new List<int>();
        var controller = new RetryController(new RetryStrategy(2, TimeSpan.Zero, 5, true));
        controller.OnBeforeRetry += e => intervals.Add(e.IntervalMs);
        Assert.True(await controller.RetryDelayAsync(CancellationToken.None));
        Assert.True(await controller.RetryDelayAsync(CancellationToken.None));
        Assert.False(await controller.RetryDelayAsync(CancellationToken.None));
        Assert.Equal(new[] { 5, 10 }, intervals);
        Assert.Equal("2retry_minutes", new RetryController.RetryEventArgs(90000).FormatInterval());
    }

    [Fact]
    public void ZipTakesDataAndWildcardFilesAndCutsToMaxSize()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(dir, "a.log"), "first");
        File.WriteAllText(Path.Combine(dir, "b.txt"), "skipped");

        var entries = ZipHelper.UnZipData(ZipHelper.CreateZipData(new BaseZipEntry[] { new DataZipEntry("info.json", "{}"), new FileZipEntry("logs", Path.Combine(dir, "*.log")) }));
        Assert.Equal(new[] { "info.json", "logs/a.log" }, entries.Select(e => e.Name));
        Assert.Equal("first", Encoding.UTF8.GetString(entries[1].Data));

        var big = new DataZipEntry("big.bin", RandomNumberGenerator.GetBytes(4000));
        var cut = ZipHelper.UnZipData(ZipHelper.CreateZipData(new BaseZipEntry[] { new DataZipEntry("small", "x"), big }, 1000));
        Assert.Equal(new[] { "small" }, cut.Select(e => e.Name));
    }

    [Fact]
    public async Task HttpHelperTurnsFailuresIntoProblems()
    {
        var handler = new Handler(r => r.RequestUri.AbsolutePath switch
        {
            "/ok" => new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("""{"Value":7}""") },
            "/problem" => new HttpResponseMessage(HttpStatusCode.Conflict) { Content = new StringContent("""{"title":"Busy","code":12,"status":"409","knownType":409}""") },
            "/forbidden" => new HttpResponseMessage(HttpStatusCode.Forbidden),
            _ => new HttpResponseMessage(HttpStatusCode.NotFound) { ReasonPhrase = "Not Found" },
        });

        Assert.Equal(7, (await HttpHelper.GetAsync<Dictionary<string, int>>(handler, "api", "ok"))["Value"]);
        var problem = await Assert.ThrowsAsync<ProblemException>(() => HttpHelper.GetAsync(handler, "api", "problem"));
        Assert.Equal(("Busy", 12, HttpStatusCode.Conflict, ProblemKnownType.Conflict), (problem.Title, problem.Code, problem.Status.Value, problem.KnownType));
        Assert.Equal(ProblemKnownType.Forbidden, (await Assert.ThrowsAsync<ProblemException>(() => HttpHelper.PostAsync(handler, "api", "forbidden"))).KnownType);
        Assert.Equal("NotFound", (await Assert.ThrowsAsync<Exception>(() => HttpHelper.GetAsync(handler, "api", "missing"))).Message);
    }
}
