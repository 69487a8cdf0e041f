/*
 * Keeps an installation current by fetching a signed release list and then downloading files into
 * place. FetchManifestAsync starts one FetchOneAsync per mirror, all sharing a linked deadline
 * token and a StrongBox flag. The first valid manifest shortens that deadline to the grace period,
 * and the highest serial is then chosen. DownloadAsync tries mirrors with the preferred one first,
 * each attempt under its own stall budget. DownloadToAsync streams each file into a part file
 * while hashing it, and WriteLocalAsync turns disk write failures into local errors. Failures end
 * as UpdateException with an UpdateError category, and an optional recorder receives each mirror's
 * outcome.
 */
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace Launcher.Core;

/// <summary>What the UI needs to draw a bar: stage, progress, and the file in hand.</summary>
/// <param name="Done">Progress within the current stage's own unit.</param>
/// <param name="Total">Size of that unit.</param>
public readonly record struct UpdateProgress(UpdateStage Stage, long Done, long Total, string? CurrentFile = null);

public sealed class UpdateClient
{
    public const string EnvelopeName = "manifest.signed";
    /// <summary>
    /// Caps the envelope download at 32 MiB, which is 33,554,432 bytes.
    /// </summary>
    private const int MaxEnvelopeBytes = 32 * 1024 * 1024;
    /// <summary>
    /// Sets the slowest acceptable rate used to size each file attempt's budget in DownloadAsync.
    /// </summary>
    public const int MinBytesPerSecond = 4096;

    /// <summary>How long after a complete manifest a slower mirror may still speak.</summary>
    public static readonly TimeSpan MirrorGrace = TimeSpan.FromSeconds(3);

    private readonly HttpClient http;
    private readonly IReadOnlyList<byte[]> publicKeys;
    private readonly string product;
    /// <summary>
    /// Idle timeout passed to every HTTP call and every stream read.
    /// </summary>
    private readonly TimeSpan idle;
    private readonly TimeSpan manifestDeadline;
    private readonly TimeSpan mirrorGrace;

    /// <summary>
    /// Requires at least one mirror. Defaults are HttpLimits.DefaultIdleTimeout for idle, 20 s for
    /// the manifest deadline and MirrorGrace for the grace period.
    /// </summary>
    public UpdateClient(HttpClient http, IReadOnlyList<Uri> mirrors, IReadOnlyList<byte[]> publicKeys, string product,
        TimeSpan? idleTimeout = null,
        TimeSpan? manifestDeadline = null,
        TimeSpan? mirrorGrace = null)
    {
        if (mirrors.Count <= 0) throw new ArgumentException("no update mirrors", nameof(mirrors));
        this.mirrorGrace = mirrorGrace ?? MirrorGrace; Mirrors = mirrors; this.http = http; this.publicKeys = publicKeys;
        this.product = product; this.idle = idleTimeout ?? HttpLimits.DefaultIdleTimeout; this.manifestDeadline = manifestDeadline ?? TimeSpan.FromSeconds(20);
    }

    public IReadOnlyList<Uri> Mirrors { get; }

    /// <summary>Fetch the signed manifest: races all mirrors and keeps the highest serial.</summary>
    public async Task<SignedManifest> FetchManifestAsync(long minSerial, CancellationToken ct, UpdateRecorder? rec = null)
    {
        // The linked source lets caller cancellation stop every mirror, and the deadline adds its
        // own time limit on top.
        using var deadline = CancellationTokenSource.CreateLinkedTokenSource(ct);
        deadline.CancelAfter(manifestDeadline);

        // Shared by reference with every fetch, so a mirror cancelled after the first success
        // reports "late" instead of "timeout".
        var grace = new StrongBox<bool>();
        var tasks = Mirrors.Select(m => FetchOneAsync(m, grace, deadline.Token)).ToList();
        var pending = new List<Task<(SignedManifest? Manifest, Exception? Error, string Result, TimeSpan Elapsed)>>(tasks);
        // Waits for every mirror, not just the first. FetchOneAsync turns every failure into a
        // result tuple, so reading done.Result does not throw.
        while (pending.Count > 0)
        {
            var done = await Task.WhenAny(pending).ConfigureAwait(false);
            pending.Remove(done);

            // Only the first success that arrives while other mirrors are still pending sets the
            // grace period. CancelAfter reschedules the timer: with a 20 s deadline and a success
            // at 2 s, the others now stop at 5 s. With a success at 19 s, they get until 22 s.
            if (!Volatile.Read(in grace.Value) && done.Result.Manifest is not null && pending.Count > 0)
            {
                Volatile.Write(ref grace.Value, true);
                deadline.CancelAfter(mirrorGrace);
            }
        }

        // Caller cancellation surfaces here, after all tasks have settled, because the tasks
        // report it as timeouts.
        ct.ThrowIfCancellationRequested();
        // Results line up by index with Mirrors because the tasks were built from Mirrors in
        // order.
        var results = tasks.Select(t => t.Result).ToList();

        Exception? lastError = null;
        ManifestException? lastReject = null;
        SignedManifest? best = null;
        // A strictly higher serial wins, so on a tie the earlier mirror is kept. Only the last
        // rejection and the last other error are kept.
        foreach (var (m, err, _, _) in results)
            if (m is not null) { if (best is null || m.Manifest.Serial > best.Manifest.Serial) best = m; }
            else if (err is ManifestException re) lastReject = re; else lastError = err;

        if (rec is not null)
            for (int i = 0; i < Mirrors.Count; ++i)
            {
                var r = results[i];
                // A verified manifest older than minSerial is recorded as "old_release" instead of
                // "ok".
                var outcome = r.Manifest is not null && r.Manifest.Manifest.Serial < minSerial
                    ? "old_release" : r.Result;
                rec.Manifest(Mirrors[i], i, outcome, r.Elapsed);
            }
        // For example, a best serial of 41 with minSerial 42 falls through to the Offline "only
        // older releases" error.
        if (best is not null && best.Manifest.Serial >= minSerial) { rec?.ManifestServed(best.Mirror, IndexOf(best.Mirror)); return best; }
        if (best is not null)
            throw new UpdateException(UpdateError.Offline,
                $"only older releases on the mirrors ({best.Manifest.Serial}, installed {minSerial})");
        // BadManifest is thrown only when manifests were rejected and no mirror had any other kind
        // of failure. Otherwise Offline is thrown, preferring the network error.
        if (lastReject is not null && lastError is null)
            throw new UpdateException(UpdateError.BadManifest, lastReject.Message, lastReject);
        throw new UpdateException(UpdateError.Offline, lastError?.Message ?? lastReject?.Message ?? "no mirror reachable", lastError ?? lastReject);
    }

    /// <summary>
    /// Returns 0 when the mirror is not in the list, for example a preferred URI that is not one of
    /// the Mirrors.
    /// </summary>
    private int IndexOf(Uri mirror) { for (int i = 0; i < Mirrors.Count; i++) if (Mirrors[i] == mirror) return i; return 0; }
    private async Task<(SignedManifest? Manifest, Exception? Error, string Result, TimeSpan Elapsed)>
        FetchOneAsync(Uri mirror, StrongBox<bool> grace, CancellationToken ct)
    {
        var sw = Stopwatch.StartNew();
        try
        {
            var envelope = await HttpLimits.GetBytesAsync(http, new Uri(mirror, EnvelopeName), MaxEnvelopeBytes, idle, ct).ConfigureAwait(false);
            // Malformed framing and a bad signature are different failures; the UI describes them differently.
            if (!Signing.TryUnwrap(envelope, out var manifest, out var sig))
                return (null, new ManifestException("release file is malformed"), "bad_manifest", sw.Elapsed);
            if (!Signing.Verify(manifest, sig, publicKeys))
                return (null, new ManifestException("release signature does not verify"), "bad_signature", sw.Elapsed);
            var m = Manifest.Parse(manifest);
            // A ManifestException thrown while parsing or validating is reported as bad_manifest
            // by the catch below.
            m.Validate(product, true);
            return (new SignedManifest(m, mirror), null, "ok", sw.Elapsed);
        }
        catch (OperationCanceledException ex)
        {
            // Our deadline or post-quorum grace reached us. Caller cancellation is rethrown by the caller.
            string result = Volatile.Read(in grace.Value) ? "late" : "timeout";
            // Wrapped as an IOException so the caller counts it as a network error, not a
            // rejection.
            return (null, new IOException($"{mirror}: no complete answer in time", ex), result, sw.Elapsed);
        }
        catch (ManifestException mx) { return (null, mx, "bad_manifest", sw.Elapsed); }
        catch (Exception ex) { return (null, ex, MirrorResults.Classify(ex), sw.Elapsed); }
    }

    /// <summary>
    /// One file: try each mirror in order, preferred first, until one serves a
    /// byte-exact copy. Temp file + rename: the real file is either the old one or the new one, never half.
    /// </summary>
    public async Task DownloadAsync(ManifestFile file, string destination, string tempDir,
        Uri? preferred, IProgress<long>? bytes, CancellationToken ct, UpdateRecorder? rec = null)
    {
        Directory.CreateDirectory(tempDir);
        // The hash plus eight GUID hex digits keeps concurrent downloads of the same content out
        // of each other's part file.
        var part = Path.Combine(tempDir, $"{file.Sha256}.{Guid.NewGuid().ToString("N")[..8]}.part");
        Exception? last = null;
        int tries = 0;

        foreach (var mirror in Order(preferred))
        {
            long counted = 0;
            // Counts attempts across mirrors, and FileDone receives the total.
            ++tries;

            var sw = Stopwatch.StartNew();
            var lastByte = TimeSpan.Zero;
            // Tracks this attempt's bytes so they can be rolled back, records when the last byte
            // arrived, and forwards the progress.
            void countBytes(long n) { counted += n; lastByte = sw.Elapsed; bytes?.Report(n); }
            using var stall = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // The budget is idle plus size divided by 4096 seconds. With a 30 s idle, a 1 MiB file
            // gets 30 + 256 = 286 s.
            stall.CancelAfter(idle + TimeSpan.FromSeconds(file.Size / (double)MinBytesPerSecond));
            try
            {
                await DownloadToAsync(new Uri(mirror, Manifest.ObjectKey(file.Sha256)), part, file,
                    countBytes, stall.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // Caller cancellation stops the whole download, and no other mirror is tried.
                TryDelete(part);
                throw;
            }
            catch (OperationCanceledException ex)
            {
                last = new IOException($"{file.Path}: too slow from {mirror.Host}", ex);
                // The attempt is called a timeout if the last byte came at least 80% of idle ago.
                // With a 30 s idle, a 25 s silence is a timeout (25 ≥ 24); otherwise the data was
                // merely slow.
                bool timeout = sw.Elapsed - lastByte >= idle * 0.8;
                rec?.FileAttempt(mirror, IndexOf(mirror), timeout ? "timeout" : "slow", file.Size, counted, sw.Elapsed);
                TryDelete(part);
                // Retracts this attempt's bytes so that progress does not count them twice when
                // the next mirror resends the file.
                bytes?.Report(-counted);
                continue;
            }
            catch (UpdateException) { TryDelete(part); throw; }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or InvalidDataException or IOException)
            {
                // These failures are blamed on the mirror, so the loop moves on to the next one.
                // UpdateException, just above, is rethrown at once.
                last = ex;
                rec?.FileAttempt(mirror, IndexOf(mirror), MirrorResults.Classify(ex), file.Size, counted, sw.Elapsed);
                TryDelete(part);
                bytes?.Report(-counted);
                continue;
            }
            // DownloadToAsync returns only when both size and hash match, so the full size is
            // reported.
            rec?.FileAttempt(mirror, IndexOf(mirror), "ok", file.Size, file.Size, sw.Elapsed);

            Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
            // Overwrites the destination. An access failure becomes AccessDenied, and any other
            // IOException becomes FileInUse.
            try { File.Move(part, destination, true); }
            catch (UnauthorizedAccessException ex) { TryDelete(part); throw new UpdateException(UpdateError.AccessDenied, $"cannot write {file.Path}", ex); }
            catch (IOException ex) { TryDelete(part); throw new UpdateException(UpdateError.FileInUse, $"cannot replace {file.Path}", ex); }
            rec?.FileDone(tries);
            return;
        }
        // Reached only after every mirror has failed; last holds the most recent failure.
        throw new UpdateException(UpdateError.Download, $"{file.Path}: {last?.Message}", last);
    }

    private IEnumerable<Uri> Order(Uri? preferred)
    {
        // The preferred mirror goes first and is then skipped. A preferred URI that is not in
        // Mirrors is tried in addition to them.
        if (preferred is not null) yield return preferred;
        foreach (var m in Mirrors) if (m != preferred) yield return m;
    }

    private async Task DownloadToAsync(Uri uri, string part, ManifestFile file, Action<long> onBytes, CancellationToken ct)
    {
        // Headers and each later chunk read are both bounded by the idle timeout.
        using var resp = await HttpLimits.GetAsync(http, uri, idle, ct).ConfigureAwait(false);
        await using var src = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
        using var sha = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        long total = 0;
        FileStream dst;
        // FileMode.Create truncates any leftover. Open failures become UpdateException, which
        // DownloadAsync rethrows without trying another mirror.
        try { dst = new(part, FileMode.Create, FileAccess.Write, FileShare.None, 65536, useAsync: true); }
        catch (UnauthorizedAccessException ex) { throw new UpdateException(UpdateError.AccessDenied, "cannot write to the game folder", ex); }
        catch (IOException ex) { throw new UpdateException(UpdateError.LocalIo, "cannot write to the game folder", ex); }
        try
        {
            var buf = new byte[65536];
            int n;
            while ((n = await HttpLimits.ReadAsync(src, buf, idle, ct).ConfigureAwait(false)) > 0)
            {
                total += n;
                // Stops before hashing or writing the excess. With Size 100 and 64-byte chunks,
                // the second chunk brings total to 128 and throws.
                if (total > file.Size) throw new BadContentException("long", $"{file.Path}: more data than the manifest says");
                sha.AppendData(buf, 0, n);
                await WriteLocalAsync(() => dst.WriteAsync(buf.AsMemory(0, n), ct)).ConfigureAwait(false);
                onBytes(n);
            }
            // The flush goes through WriteLocalAsync so a disk-full error during flush is also
            // reported as LocalIo.
            await WriteLocalAsync(() => dst.FlushAsync(ct)).ConfigureAwait(false);
        }
        finally
        {
            // An IOException on dispose is ignored, so it cannot replace an exception already
            // leaving the try block.
            try { await dst.DisposeAsync().ConfigureAwait(false); }
            catch (IOException) { }
        }
        // A short body is only detected here, after the stream ends and the file is closed.
        if (total != file.Size)
            throw new BadContentException("short", $"{file.Path}: size {total}, expected {file.Size}");
        // Lowercase hex is compared ordinally, so a manifest hash only matches if it is written in
        // lowercase hex.
        string got = Convert.ToHexStringLower(sha.GetHashAndReset());
        if (!string.Equals(got, file.Sha256, StringComparison.Ordinal))
            throw new BadContentException("hash", $"{file.Path}: sha256 mismatch");
    }

    // The network and the disk fail differently; the UI words them differently. Every write to disk
    // goes through here, so only an IOException from a local write becomes a local error.
    private static async Task WriteLocalAsync(Func<ValueTask> write)
    {
        // Only IOException is converted; cancellation and other exceptions pass through unchanged.
        try { await write().ConfigureAwait(false); }
        catch (IOException ex) { throw new UpdateException(UpdateError.LocalIo, "cannot write to the game folder (disk full?)", ex); }
    }

    /// <summary>
    /// Adapts Task-returning writes such as FlushAsync so both forms share one catch.
    /// </summary>
    private static Task WriteLocalAsync(Func<Task> write)
        => WriteLocalAsync(() => new ValueTask(write()));

    /// <summary>
    /// Ignores IO and access errors. File.Delete does not throw for a file that does not exist.
    /// </summary>
    internal static void TryDelete(string path) { try { File.Delete(path); } catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { } }
}

/// <summary>Plan = what still needs bytes, and what has to go.</summary>
public sealed record UpdatePlan(IReadOnlyList<ManifestFile> Download, IReadOnlyList<string> Remove)
{
    /// <summary>
    /// Total bytes still to fetch, summed over the declared file sizes.
    /// </summary>
    public long DownloadBytes => Download.Sum(f => f.Size);
    /// <summary>
    /// True only when there is nothing to download and nothing to remove.
    /// </summary>
    public bool Empty => Download.Count == 0 && Remove.Count == 0;
}
