/*
 * Synchronizes the game folder with the server's signed manifest in one pass. RunAsync wraps
 * RunCoreAsync so that every exit path closes the run recorder with an outcome, and raw
 * file-system failures reach callers as UpdateException. RunCoreAsync clears scratch files, loads
 * LauncherState and fetches the manifest, and may stop early to report a changed launcher.
 * Otherwise PlanAsync compares the platform-filtered files against disk through the LocalIndex. Up
 * to three downloads then share one lock for byte totals and index commits, stale files are
 * deleted, and the serial, version and game exe are saved last.
 */
using System.IO;

namespace Launcher.Core;

/// <summary>
/// Brings the game folder in line with the server's manifest: fetch the
/// signed manifest, plan downloads and removals, download changed files in
/// parallel, and delete what the manifest no longer lists.
/// </summary>
/// <remarks>
/// The launcher is never hash-synced from disk; a changed launcher comes
/// back as <see cref="UpdateResult.LauncherUpdate"/> and the UI asks the
/// user before swapping itself in.
/// </remarks>
public sealed class Updater(UpdateClient client, string root, bool mac = false)
{
    /// <summary>Concurrent file downloads.</summary>
    public const int Parallel = 3;

    /// <summary>The game folder.</summary>
    public string Root { get; } = Path.GetFullPath(root);

    /// <summary>Accounting from the most recent run, for the diagnostics line.</summary>
    public UpdateRecorder? LastRun { get; private set; }

    /// <summary>Scratch tree for in-flight downloads; never part of the game.</summary>
    private string TempDir => Path.Combine(Root, ".launcher", "tmp");

    /// <summary>
    /// Run the whole pipeline: fetch the signed manifest, plan, download,
    /// and delete what the manifest no longer lists. When the manifest's
    /// launcher entry differs from the running exe, skips the game sync
    /// and reports the launcher for the user's OK.
    /// </summary>
    /// <param name="repair">Re-hash every file instead of trusting local
    /// (size, mtime) matches — an integrity check that costs a full read.</param>
    /// <param name="launcherExe">This launcher's own executable, or null to
    /// skip the launcher check (tests).</param>
    /// <exception cref="UpdateException"/>
    public async Task<UpdateResult> RunAsync(
        bool repair, string? launcherExe,
        IProgress<UpdateProgress>? progress, CancellationToken ct)
    {
        // A fresh recorder is made for each run and assigned to LastRun before any work, so a
        // failed or cancelled run still leaves its accounting visible.
        var rec = new UpdateRecorder { Repair = repair };
        LastRun = rec;
        try
        {
            var result = await RunCoreAsync(repair, launcherExe, progress, rec, ct).ConfigureAwait(false);
            // A result that carries a launcher entry means the game sync was skipped, so it is
            // recorded as a self-update rather than a plain success.
            rec.Finish(result.LauncherUpdate is null ? "ok" : "self_update");
            return result;
        }
        catch (UpdateException e)
        {
            // Errors that are already classified keep their own category; only the recorder's
            // outcome string is derived from it.
            rec.Finish(UpdateRecorder.OutcomeOf(e.Error));
            throw;
        }
        catch (OperationCanceledException)
        {
            rec.Finish("cancelled");
            throw;
        }
        catch (UnauthorizedAccessException e)
        {
            // Access failures from anywhere in the pipeline are wrapped so callers only ever catch
            // UpdateException, and the original is kept as the inner exception.
            rec.Finish(UpdateRecorder.OutcomeOf(UpdateError.AccessDenied));
            throw new UpdateException(UpdateError.AccessDenied,
                "cannot write to the game folder", e);
        }
        catch (IOException e)
        {
            rec.Finish(UpdateRecorder.OutcomeOf(UpdateError.LocalIo));
            throw new UpdateException(UpdateError.LocalIo,
                "game folder: " + e.Message, e);
        }
        catch
        {
            // Any other exception is recorded generically and rethrown unchanged.
            rec.Finish("error");
            throw;
        }
    }

    /// <summary>
    /// Fetch the current server manifest without downloading anything —
    /// the cheap freshness probe behind the pre-launch "game is out of
    /// date" check.
    /// </summary>
    /// <exception cref="UpdateException"/>
    public async Task<Manifest> LatestAsync(CancellationToken ct)
        => (await client.FetchManifestAsync(
                LauncherState.Load(Root).LastSerial, ct, null).ConfigureAwait(false)).Manifest;

    /// <exception cref="UpdateException"/>
    /// <exception cref="OperationCanceledException"/>
    /// <exception cref="IOException"/>
    /// <exception cref="UnauthorizedAccessException"/>
    private async Task<UpdateResult> RunCoreAsync(
        bool repair, string? launcherExe,
        IProgress<UpdateProgress>? progress, UpdateRecorder rec, CancellationToken ct)
    {
        progress?.Report(new(UpdateStage.Connecting, 0, 0, null));
        // Clearing scratch first discards partial downloads left by an interrupted run before any
        // new download uses TempDir.
        CleanTemp();
        var state = LauncherState.Load(Root);
        rec.FromSerial = state.LastSerial;
        // A nonzero PendingSerial means an earlier run began applying an update and never reached
        // the final state save.
        rec.Resumed = state.PendingSerial != 0;
        // The last applied serial goes with the fetch, and rec lets the client add its own
        // accounting.
        var signed = await client.FetchManifestAsync(state.LastSerial, ct, rec).ConfigureAwait(false);
        var manifest = signed.Manifest;
        rec.TargetSerial = manifest.Serial;

        // Launcher self-update: never replace the running launcher here —
        // let the user confirm first.
        if (launcherExe is not null
            && manifest.Launcher is { } launcher
            && await LauncherDiffersAsync(launcherExe, launcher, ct).ConfigureAwait(false))
            return new(manifest, 0, 0, launcher);

        var index = LocalIndex.Load(Root);
        var plan = await PlanAsync(manifest, index, repair, progress, ct).ConfigureAwait(false);

        // An empty plan writes nothing to disk, so PendingSerial is left as it was and no state
        // save happens at this point.
        if (!plan.Empty)
        {
            // The update is about to become real on disk: remember its
            // serial so a dropped connection or crash resumes this target
            // instead of surfacing "data changed" as a hard failure.
            state.PendingSerial = manifest.Serial;
            state.Save(Root);
        }

        // done is shared by every download task and is only read or changed under lockObj, while
        // total stays fixed at the planned byte count.
        long done = 0, total = plan.DownloadBytes;
        rec.BytesPlanned = total;
        progress?.Report(new(UpdateStage.Downloading, 0, total, null));
        var lockObj = new object();
        rec.DownloadStarted();
        try
        {
        // Up to Parallel (3) files download at once. If one body throws, ForEachAsync stops
        // starting new files and rethrows after the running ones end.
        await System.Threading.Tasks.Parallel.ForEachAsync(
            plan.Download,
            new ParallelOptions { MaxDegreeOfParallelism = Parallel, CancellationToken = ct },
            async (f, token) =>
            {
                // Downloads, planning and removal all map the manifest's relative path under Root
                // through the same SafePath.Resolve.
                var dest = SafePath.Resolve(Root, f.Path);
                var sync = new SyncProgress(n =>
                {
                    long current;
                    // The addition and the read happen together under the lock, so no increment is
                    // lost. For example, threads adding 100 and 200 to 0 report 100 then 300, or
                    // 200 then 300.
                    lock (lockObj) current = done += n;
                    // The report is made outside the lock, so reports from different threads can
                    // reach the consumer out of order.
                    progress?.Report(new(UpdateStage.Downloading, current, total, f.Path));
                });
                // TempDir is passed as the scratch location, together with the mirror that came
                // with the signed manifest.
                await client.DownloadAsync(f, dest, TempDir, signed.Mirror, sync, token, rec).ConfigureAwait(false);
                // Commit this one file in the index right away, so a failed
                // run keeps everything already committed valid.
                lock (lockObj) index.Record(Root, f.Path, f.Sha256);
            }).ConfigureAwait(false);
        }
        finally
        {
            rec.DownloadEnded();

            // Keep every commit that already succeeded — the next run
            // then only pays for what is still missing.
            TrySave(index);
        }

        progress?.Report(new(UpdateStage.Finishing, total, total, null));

        // Removal is reached only when every download succeeded. An exception above skips it and
        // leaves PendingSerial set for the next run.
        int removed = 0;
        foreach (var rel in plan.Remove)
        {
            try
            {
                File.Delete(SafePath.Resolve(Root, rel));
                // Forget runs only after a successful delete, so the index never drops an entry
                // for a file that is still on disk.
                index.Forget(rel);
                removed++;
            }
            catch (UnauthorizedAccessException e)
            {
                throw new UpdateException(UpdateError.AccessDenied, "cannot delete " + rel, e);
            }
            catch (IOException e) // open by the game -> it is still running
            {
                // This becomes FileInUse rather than LocalIo, because RunAsync passes an
                // UpdateException through untouched.
                throw new UpdateException(UpdateError.FileInUse, "cannot delete " + rel, e);
            }
        }
        TrySave(index);

        // Record the serial only after everything applied cleanly. A fully
        // up-to-date folder at a newer serial also advances the state.
        // GameExe is recorded alongside the serial: a manifest version can
        // fix the entrypoint, and the recorded serial alone would then make
        // the state look current while the launcher starts the old game.
        var gameExe = manifest.GameExeFor(mac);
        // The state is written only when something differs, so a run that finds the folder already
        // current makes no write.
        if (state.LastSerial != manifest.Serial
            || state.PendingSerial != 0
            || state.Version != manifest.Version
            || state.GameExe != gameExe)
        {
            state.LastSerial = manifest.Serial;
            // Clearing PendingSerial marks the resume target as reached.
            state.PendingSerial = 0;
            state.Version = manifest.Version;
            state.GameExe = gameExe;
            state.Save(Root);
        }

        // Scratch is cleared again after success; after a failure, the opening cleanup of the next
        // run handles it.
        CleanTemp();

        progress?.Report(new(UpdateStage.Done, total, total, null));
        return new(manifest, plan.Download.Count, removed, null);
    }

    /// <summary>
    /// Work out what has to download and what must be removed: hash each
    /// changed manifest file (or, in repair mode, anything that merely
    /// looks changed), and re-check whether each stale file is still
    /// there (the user may have removed it already). Manifest files are
    /// filtered by the platform rules, so one manifest serves every
    /// platform.
    /// </summary>
    /// <exception cref="OperationCanceledException"/>
    /// <exception cref="IOException"/>
    /// <exception cref="UnauthorizedAccessException"/>
    public async Task<UpdatePlan> PlanAsync(
        Manifest manifest, LocalIndex index, bool repair,
        IProgress<UpdateProgress>? progress, CancellationToken ct)
    {
        var download = new List<ManifestFile>();
        // Filtering happens before the totals are taken, so progress covers only the files this
        // platform will check.
        var files = manifest.Files
            .Where(f => PlatformFiles.Wants(f.Path, mac))
            .ToList();
        // Skipped and missing files advance checkedBytes by their full size, and hashed files
        // advance it by the bytes reported. For example, sizes 10 and 30 with the first one
        // missing give 10, then up to 40.
        long total = files.Sum(f => f.Size), checkedBytes = 0;
        progress?.Report(new(UpdateStage.Checking, 0, total, null));
        foreach (var f in files)
        {
            ct.ThrowIfCancellationRequested();
            var info = new FileInfo(SafePath.Resolve(Root, f.Path));
            // A present Once file is skipped even when its size or content differs, so repair mode
            // never overwrites it either.
            if (f.Once && info.Exists)
            {
                // Immutable save: never re-written once present.
                checkedBytes += f.Size;
                continue;
            }
            // A missing file or a size mismatch needs no hashing and goes straight to the download
            // list.
            if (!info.Exists || info.Length != f.Size)
            {
                download.Add(f);
                checkedBytes += f.Size;
                progress?.Report(new(UpdateStage.Checking, checkedBytes, total, f.Path));
                continue;
            }

            // The callback runs inline on whatever thread hashes the file and adds each reported
            // count into checkedBytes.
            var sync = new SyncProgress(n => progress?.Report(
                new(UpdateStage.Checking, checkedBytes += n, total, f.Path)));
            // Passing !repair lets the index reuse a cached hash outside repair mode. The
            // comparison is ordinal, so the hash strings must match exactly, case included.
            if (!string.Equals(await index.HashAsync(Root, f.Path, !repair, sync, ct).ConfigureAwait(false),
                f.Sha256, StringComparison.Ordinal))
                download.Add(f);
        }

        // Only removal entries still on disk are returned, so files the user already deleted are
        // neither counted nor retried.
        var present = manifest.Remove
            .Where(r => File.Exists(SafePath.Resolve(Root, r)))
            .ToList();
        return new(download, present);
    }

    /// <summary>True when the manifest's launcher entry says the local
    /// exe is not the published one. No exe, no answer — skip quietly.</summary>
    private static async Task<bool> LauncherDiffersAsync(
        string exe, ManifestFile l, CancellationToken ct)
    {
        var info = new FileInfo(exe);
        // A missing exe reports no difference, so the game sync goes ahead.
        if (!info.Exists) return false;
        // A size mismatch decides without reading the file; only equal sizes pay for a full
        // SHA-256.
        if (info.Length != l.Size) return true;
        return !string.Equals(
            await Hashing.Sha256FileAsync(exe, null, ct).ConfigureAwait(false), l.Sha256, StringComparison.Ordinal);
    }

    /// <summary>
    /// Persist the local index without ever failing the update over it —
    /// the index is a cache, so a failed save only costs re-hashing next
    /// run.
    /// </summary>
    private void TrySave(LocalIndex index)
    {
        try { index.Save(Root); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // Best effort: the next run may have to re-hash.
        }
    }

    /// <summary>
    /// Remove scratch downloads left by interrupted runs. Safe: temp files
    /// are downloads-in-progress.
    /// </summary>
    private void CleanTemp()
    {
        // A locked scratch file makes the recursive delete throw, and whatever is left stays until
        // a later run clears it.
        try { if (Directory.Exists(TempDir)) Directory.Delete(TempDir, recursive: true); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // Never fail a run over leftover scratch files.
        }
    }
}
