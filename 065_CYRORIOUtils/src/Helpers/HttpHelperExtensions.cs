namespace CYRORIO.Utils.Helpers;

/// <summary>HttpHelper's client and response methods in the extension form the legacy agent (043, 026) calls them in.</summary>
public static class HttpHelperExtensions
{
    public static Task RethrowExceptionAsync(this HttpResponseMessage response, CancellationToken cancellationToken = default) =>
        HttpHelper.RethrowExceptionAsync(response, cancellationToken);

    public static Task<T0?> GetAsync<T0>(this HttpClient client, string endpoint, CancellationToken cancellationToken = default) =>
        HttpHelper.GetAsync<T0>(client, endpoint, cancellationToken);

    public static Task<T1?> PostAsync<T0, T1>(this HttpClient client, string endpoint, T0 content, CancellationToken cancellationToken = default) =>
        HttpHelper.PostAsync<T0, T1>(client, endpoint, content, cancellationToken);
}
