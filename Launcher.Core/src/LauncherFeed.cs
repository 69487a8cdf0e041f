/*
 * Fetches a size-capped JSON feed and prunes it to valid content. Parse drops bad news and channel
 * entries, keeps at most 8 news items and gives null for unusable JSON. WebLink is the single test
 * for which URLs may open in a browser.
 */
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Launcher.Core;

/// <summary>Optional launcher feed with news and server status. Fetched with a size cap and an idle timeout; a missing or broken feed yields null.</summary>
public sealed class LauncherFeed
{
    public List<NewsItem> News { get; set; } = [];

    /// <summary>Null when the feed carries no status.</summary>
    public ServerStatus? Status { get; init; }

    public sealed class NewsItem
    {
        public string? Title { get; init; }
        public string? Url { get; init; }
        public DateTimeOffset? Date { get; init; }
        public string? Category { get; init; }
        public bool Pinned { get; init; }
    }

    public sealed class ServerStatus
    {
        public bool Online { get; init; }
        public List<ChannelStatus> Channels { get; set; } = [];
    }

    public sealed class ChannelStatus
    {
        public string? Name { get; init; }
        public bool Online { get; init; }
    }

    const int MaxBytes = 256 * 1024;

    public static async Task<LauncherFeed?> FetchAsync(HttpClient http, Uri url, TimeSpan idle, CancellationToken ct)
    {
        // Any failure gives null. The exception is cancellation while ct is cancelled, which is
        // rethrown; a cancellation with ct still live, such as a timeout, also gives null.
        try { return Parse(await HttpLimits.GetBytesAsync(http, url, MaxBytes, idle, ct).ConfigureAwait(false)); }
        catch (Exception e) when (e is not OperationCanceledException || !ct.IsCancellationRequested) { return null; }
    }

    public static LauncherFeed? Parse(ReadOnlySpan<byte> json)
    {
        try
        {
            // A JSON null literal deserializes to null.
            var feed = JsonSerializer.Deserialize(json, CoreJson.Default.LauncherFeed);
            if (feed == null) return null;
            // A bad entry drops alone; the rest of the feed still shows.
            feed.News?.RemoveAll(n => n == null || string.IsNullOrEmpty(n.Title) || !IsWebLink(n.Url));
            // The first 8 items are kept in feed order, with no sorting by date or Pinned.
            if (feed.News?.Count > 8) feed.News.RemoveRange(8, feed.News.Count - 8);
            // A missing channel list becomes empty, so callers can enumerate it without a null
            // check.
            if (feed.Status != null) feed.Status.Channels = feed.Status.Channels?.Where(c => c != null && !string.IsNullOrEmpty(c.Name)).ToList() ?? [];
            return feed;
        }
        catch (JsonException) { return null; }
    }

    /// <summary>News URLs open in the system browser: only absolute http/https links pass.</summary>
    public static bool IsWebLink(string? url) => WebLink(url) != null;

    /// <summary>The normalized target (<see cref="Uri.AbsoluteUri"/>) or <b>null</b> when not an absolute http/https link: the gate and the opener share this so the browser never gets something the check did not see.</summary>
    public static string? WebLink(string? url)
        => !Uri.TryCreate(url, UriKind.Absolute, out var u) || (u.Scheme != Uri.UriSchemeHttps && u.Scheme != Uri.UriSchemeHttp)
            ? null : u.AbsoluteUri;
}
