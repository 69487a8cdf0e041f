/*
 * Turns exceptions from mirror requests into fixed result codes, tallies each attempt by host and
 * phase under one lock, and copies the totals into an UpdateSummary for reporting. UpdateRecorder
 * is called from parallel manifest queries and concurrent file workers. Manifest, ManifestServed
 * and FileAttempt feed the per-host MirrorSummary entries, while FileDone and the setters feed
 * run-wide counters. Finish stamps the outcome and total time, and ToSummary then takes a detached
 * snapshot that can be serialized while recording continues. UpdateSummary.Notable decides whether
 * that snapshot is worth sending.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Launcher.Core;

// How each mirror attempt ended (see Classify below). Fixed codes that do not
// depend on message wording.
public static class MirrorResults
{
    public const string Ok = "ok";
    public const string Timeout = "timeout";
    public const string Slow = "slow";
    public const string Late = "late";
    public const string Dns = "dns";
    public const string Connect = "connect";
    public const string Tls = "tls";
    public const string Reset = "reset";
    public const string Hash = "hash";
    public const string Short = "short";
    public const string Long = "long";
    public const string BadSignature = "bad_signature";
    public const string BadManifest = "bad_manifest";
    public const string OldRelease = "old_release";
    public const string Other = "other";

    // The outer type often hides the real cause (HttpIOException,
    // HttpRequestException without a status code), so the inner chain is
    // walked looking for it.
    public static string Classify(Exception e)
    {
        // Each check returns at once, so an exception's own type wins over anything found deeper
        // in its inner chain.
        if (e is BadContentException b) return b.Kind;
        if (e is IdleTimeoutException) return Timeout;
        if (e is HttpIOException) return Inner<AuthenticationException>(e) ? Tls : Reset;
        if (e is HttpRequestException h)
        {
            // A response with a status gets a code built from it, for example 404 gives
            // "http_404", so these codes lie outside the constants above.
            if (h.StatusCode is { } s) return "http_" + (int)s;
            switch (h.HttpRequestError)
            {
                case HttpRequestError.NameResolutionError: return Dns;
                case HttpRequestError.SecureConnectionError: return Tls;
                case HttpRequestError.ConnectionError:
                    return Inner<AuthenticationException>(e) ? Tls : Connect;
            }
        }
        // Request error kinds not handled in the switch, and exceptions of other types, fall
        // through to these inner-chain checks.
        if (Inner<AuthenticationException>(e)) return Tls;
        if (Inner<SocketException>(e)) return Connect;
        return Other;
    }

    /// <summary>
    /// Tests the exception itself as well as every InnerException below it.
    /// </summary>
    private static bool Inner<T>(Exception e) where T : Exception
    {
        for (var x = e; x != null; x = x.InnerException)
            if (x is T) return true;
        return false;
    }
}

// A response body rejected for its content; Kind says why.
public sealed class BadContentException : IOException
{
    public BadContentException(string kind, string message) : base(message) => Kind = kind;
    public string Kind { get; }
}

// One report of an update run: counters, outcome and per-mirror results.
public sealed class UpdateSummary
{
    public int V { get; set; } = 1;   // report format version
    public string ReportId { get; set; } = Guid.NewGuid().ToString();
    public string InstallId { get; set; } = "";
    public long FromSerial { get; set; }
    public long TargetSerial { get; set; }
    // ok, offline, bad_manifest, download, file_in_use, access_denied,
    // local_io or error.
    public string Outcome { get; set; } = "";
    public bool Repair { get; set; }
    public bool Resumed { get; set; }
    public int FilesDownloaded { get; set; }
    public int FilesRetried { get; set; }
    public int HashFailures { get; set; }
    public int ShortFailures { get; set; }
    public long BytesPlanned { get; set; }
    public long BytesDownloaded { get; set; }
    public long DownloadMs { get; set; }
    public long TotalMs { get; set; }
    public List<MirrorSummary> Mirrors { get; set; } = new();

    // False when nothing in this update is worth a report: a clean ok with
    // nothing transferred and no mirror trouble.
    [JsonIgnore]
    public bool Notable =>
        Outcome != "ok" || Resumed || Repair || BytesDownloaded > 0 || FilesDownloaded > 0 ||
        Mirrors.Any(m => m.Results.Keys.Any(k => k != MirrorResults.Ok && k != MirrorResults.Late)
            || (m.Phase == UpdateRecorder.FilesPhase && m.Results.Count > 0));
}

/// <summary>
/// One host within one phase; the same host can appear twice, once for manifest and once for files,
/// and Results counts attempts per result code.
/// </summary>
public sealed class MirrorSummary
{
    public string Host { get; set; } = "";
    public int Order { get; set; }
    // manifest = how quickly each host answered. files = which hosts files came from.
    public string Phase { get; set; } = "";
    public bool Served { get; set; }
    public long Ms { get; set; }   // wall clock at that host
    public Dictionary<string, int> Results { get; set; } = new();
    // Bytes of files served successfully; Wasted is what failed attempts pulled.
    public long Bytes { get; set; }
    public long Wasted { get; set; }
    /// <summary>
    /// These two sum only successful files of at least SpeedMinBytes, so their ratio is an average
    /// rate, e.g. 2 MiB over 1000 ms.
    /// </summary>
    public long SpeedBytes { get; set; }
    public long SpeedMs { get; set; }
}

// Updater-side accountant for UpdateSummary. Thread-safe: hosts are queried
// from parallel threads, file workers run concurrently.
public sealed class UpdateRecorder
{
    /// <summary>
    /// Guards the list, stopwatches and summary; every public member takes it, so ToSummary never sees a
    /// half-applied attempt.
    /// </summary>
    private readonly object gate = new();
    /// <summary>
    /// Runs from construction, so the fallback total time covers the recorder's whole life.
    /// </summary>
    private readonly Stopwatch total = Stopwatch.StartNew();
    /// <summary>
    /// Can be started and stopped repeatedly; elapsed time accumulates across the runs.
    /// </summary>
    private readonly Stopwatch download = new();
    private readonly List<MirrorSummary> mirrors = new();
    private readonly UpdateSummary summary = new();

    public const string ManifestPhase = "manifest"; // how quickly each host answered
    public const string FilesPhase = "files";       // which hosts the files came from
    public const long SpeedMinBytes = 256 * 1024;   // smaller files are RTT-dominated, not useful as a speed sample
    /// <summary>
    /// Caps the reported entries; Get keeps up to twice this many so both phases are tracked before
    /// ToSummary trims to this count.
    /// </summary>
    private const int MaxMirrors = 8;

    /// <summary>
    /// Write-only setters; the values are read back only through ToSummary.
    /// </summary>
    public bool Repair { set { lock (gate) summary.Repair = value; } }
    public bool Resumed { set { lock (gate) summary.Resumed = value; } }
    public long FromSerial { set { lock (gate) summary.FromSerial = value; } }
    public long TargetSerial { set { lock (gate) summary.TargetSerial = value; } }
    public long BytesPlanned { set { lock (gate) summary.BytesPlanned = value; } }

    public void DownloadStarted() { lock (gate) download.Start(); }
    public void DownloadEnded() { lock (gate) download.Stop(); }
    public void Finish(string outcome) { lock (gate) { summary.Outcome = outcome; summary.TotalMs = (long)total.Elapsed.TotalMilliseconds; } }

    /// <summary>
    /// Finds the entry by lowercased host and phase, creating it with a negative order raised to
    /// zero. Once 16 entries are kept, a new one is still returned and updated but never stored, so
    /// its results stay out of the report. Callers must already hold gate.
    /// </summary>
    private MirrorSummary Get(Uri mirror, int order, string phase)
    {
        var host = mirror.Host.ToLowerInvariant();
        var m = mirrors.FirstOrDefault(x => x.Host == host && x.Phase == phase);
        if (m == null)
        {
            m = new MirrorSummary { Host = host, Order = Math.Max(0, order), Phase = phase };
            if (mirrors.Count < MaxMirrors * 2) mirrors.Add(m);
        }
        return m;
    }

    /// <summary>
    /// Starts a code at zero when it is new, then adds one.
    /// </summary>
    private static void Count(MirrorSummary m, string result) => m.Results[result] = m.Results.GetValueOrDefault(result) + 1;

    public void Manifest(Uri mirror, int order, string result, TimeSpan elapsed)
    {
        lock (gate)
        {
            var m = Get(mirror, order, ManifestPhase);
            Count(m, result);
            // Overwrites rather than sums, so Ms holds the latest manifest attempt's time.
            m.Ms = (long)elapsed.TotalMilliseconds;
        }
    }

    public void ManifestServed(Uri mirror, int order)
    {
        // Marks the host whose manifest was used, creating its entry if no attempt was recorded
        // for it.
        lock (gate) Get(mirror, order, ManifestPhase).Served = true;
    }

    public void FileAttempt(Uri mirror, int order, string result, long fileSize, long bytes, TimeSpan elapsed)
    {
        lock (gate)
        {
            var m = Get(mirror, order, FilesPhase);
            Count(m, result);
            if (result == MirrorResults.Ok)
            {
                m.Bytes += bytes;
                summary.BytesDownloaded += bytes;
                // Smaller files count toward bytes but not speed; the 1 ms floor keeps a sample
                // from adding zero time, e.g. a 300 KiB file finishing in 0 ms adds 1 ms.
                if (fileSize >= SpeedMinBytes) { m.SpeedBytes += bytes; m.SpeedMs += Math.Max(1, (long)elapsed.TotalMilliseconds); }
                return;
            }
            m.Wasted += Math.Max(0, bytes);   // what was pulled before it failed
            // Only hash and short failures have run-wide counters; other failures appear only in
            // the host's Results.
            if (result == MirrorResults.Hash) summary.HashFailures++;
            else if (result == MirrorResults.Short) summary.ShortFailures++;
        }
    }

    /// <summary>
    /// Called once per finished file; attempts of 2 or more mark it as retried.
    /// </summary>
    public void FileDone(int attempts)
    {
        lock (gate)
        {
            summary.FilesDownloaded++;
            if (attempts > 1) summary.FilesRetried++;
        }
    }

    /// <summary>
    /// Builds a fresh copy, including new Results dictionaries, so callers can read it while
    /// workers keep recording. Without Finish, the outcome reads "error" and the total time is
    /// taken live from the stopwatch.
    /// </summary>
    public UpdateSummary ToSummary()
    {
        lock (gate)
        {
            return new UpdateSummary
            {
                ReportId = summary.ReportId,
                FromSerial = summary.FromSerial, TargetSerial = summary.TargetSerial,
                Outcome = summary.Outcome == "" ? "error" : summary.Outcome, Repair = summary.Repair, Resumed = summary.Resumed,
                FilesDownloaded = summary.FilesDownloaded, FilesRetried = summary.FilesRetried,
                HashFailures = summary.HashFailures, ShortFailures = summary.ShortFailures,
                BytesPlanned = summary.BytesPlanned, BytesDownloaded = summary.BytesDownloaded,
                DownloadMs = (long)download.Elapsed.TotalMilliseconds, TotalMs = summary.TotalMs > 0 ? summary.TotalMs : (long)total.Elapsed.TotalMilliseconds,
                // Manifest answers come first, file hosts fill the rest.
                Mirrors = mirrors.OrderBy(m => m.Phase == ManifestPhase ? 0 : 1).ThenBy(m => m.Order).Take(MaxMirrors)
                    .Select(m => new MirrorSummary { Host = m.Host, Order = m.Order, Phase = m.Phase, Served = m.Served, Ms = m.Ms, Results = new(m.Results), Bytes = m.Bytes, Wasted = m.Wasted, SpeedBytes = m.SpeedBytes, SpeedMs = m.SpeedMs })
                    .ToList()
            };
        }
    }

    /// <summary>
    /// Any value not listed, including one outside the enum, maps to "error".
    /// </summary>
    public static string OutcomeOf(UpdateError e) => e switch
    {
        UpdateError.Offline => "offline",
        UpdateError.BadManifest => "bad_manifest",
        UpdateError.Download => "download",
        UpdateError.FileInUse => "file_in_use",
        UpdateError.AccessDenied => "access_denied",
        UpdateError.LocalIo => "local_io",
        _ => "error",
    };
}
