/*
 * HTTP calls bounded by an idle timeout: no response headers, or no bytes of the body, within the
 * idle time ends the call with IdleTimeoutException, while the caller's token still cancels.
 */
using System.Net.Http;

namespace Launcher.Core;

public sealed class IdleTimeoutException(string message) : IOException(message);

public static class HttpLimits
{
    public static readonly TimeSpan DefaultIdleTimeout = TimeSpan.FromSeconds(30);

    /// <summary>The response of a successful GET, headers read, body not yet.</summary>
    public static async Task<HttpResponseMessage> GetAsync(HttpClient http, Uri uri, TimeSpan idle, CancellationToken ct)
    {
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        cts.CancelAfter(idle);
        HttpResponseMessage resp;
        try { resp = await http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cts.Token).ConfigureAwait(false); }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            throw new IdleTimeoutException($"{uri.Host}: no answer in {idle.TotalSeconds:0} s");
        }
        if (!resp.IsSuccessStatusCode)
        {
            resp.Dispose();
            throw new HttpRequestException($"{uri}: HTTP {(int)resp.StatusCode}", null, resp.StatusCode);
        }
        return resp;
    }

    /// <summary>One read that fails when no byte arrives within the idle time.</summary>
    public static async Task<int> ReadAsync(Stream src, byte[] buf, TimeSpan idle, CancellationToken ct)
    {
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        cts.CancelAfter(idle);
        try { return await src.ReadAsync(buf, cts.Token).ConfigureAwait(false); }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            throw new IdleTimeoutException($"no data in {idle.TotalSeconds:0} s");
        }
    }

    /// <summary>A whole body of at most <paramref name="maxBytes"/>.</summary>
    public static async Task<byte[]> GetBytesAsync(HttpClient http, Uri uri, int maxBytes, TimeSpan idle, CancellationToken ct)
    {
        using var resp = await GetAsync(http, uri, idle, ct).ConfigureAwait(false);
        await using var src = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
        using var mem = new MemoryStream();
        var buf = new byte[65536];
        int n;
        while ((n = await ReadAsync(src, buf, idle, ct).ConfigureAwait(false)) > 0)
        {
            if (mem.Length + n > maxBytes) throw new BadContentException(MirrorResults.Long, $"{uri}: more than {maxBytes} bytes");
            mem.Write(buf, 0, n);
        }
        return mem.ToArray();
    }
}
