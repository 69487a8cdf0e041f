/*
 * Covers an update pass started while a game client is already running, and adds two IProgress
 * adapters. GameRunningAsync leaves the installed files alone and only asks for the latest release
 * serial, to tell the player a newer release is waiting. Unlike Progress<T>, which posts callbacks
 * to the SynchronizationContext captured at construction, the adapters call their delegate at once
 * on the reporting thread.
 */
using System.Diagnostics;
using Launcher.Core;
namespace Launcher.App.ViewModels;

public sealed partial class MainViewModel
{
    /// <summary>
    /// The screen while another client is open: no staging, no swap into a running exe. Only checks
    /// whether a newer release is waiting so the player is told.
    /// </summary>
    private async Task GameRunningAsync(bool repair, CancellationToken ct)
    {
        var installed = services.LoadState();
        // An unfinished install cannot be played, so a running client only blocks here.
        if (!installed.InstalledComplete)
        {
            Fail(L["GameRunning"], playable: false);
            return;
        }
        // The release check itself: a newer serial is published work the player should get.
        bool updateWaiting = false;
        try
        {
            var latest = await services.LatestReleaseAsync(ct);
            // Installed serial 11 and published serial 12 count as waiting; equal or lower serials
            // do not.
            updateWaiting = latest.Serial > installed.LastSerial;
        }
        catch (UpdateException ex) when (ex.Error == UpdateError.BadManifest)
        {
            // A malformed release answer is shown as a manifest error and blocks Play, unlike
            // other failures.
            Trace.WriteLine($"release check with the game running: {ex.Error}: {ex.Message}");
            Fail(L["ErrBadManifest"], playable: false);
            return;
        }
        // The serial fetch is allowed to fail with a game open: the installed files are the game.
        // A cancelled release check is not caught here.
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Trace.WriteLine("release check with the game running failed (" +
                (ex is UpdateException ue ? ue.Error.ToString() : ex.GetType().Name) + $"): {ex.Message}");
        }
        // With a newer release published, the screen says so; Retry tries once the client closes.
        Trace.WriteLine($"game running: another client allowed (installed serial {installed.LastSerial}" +
            $"{(updateWaiting ? ", newer release out" : "")}{(repair ? ", repair skipped" : "")})");
        // A waiting release wins over a repair request, which wins over the plain play text.
        StatusText = updateWaiting ? L["GameRunningUpdate"] : repair ? L["GameRunningRepair"] : L["GameRunningPlay"];
        DetailText = "";
        HasError = false;
        // Retry shows only when a release is waiting, so it can be tried after the client closes.
        ShowRetry = updateWaiting;
        ProgressVisible = false;
        // Play stays enabled in every branch that reaches here, including a failed release check.
        CanPlay = true;
    }

    /// <summary>
    /// The update pass: a running client gets the game-running screen; otherwise the folder is
    /// brought in line with the release, a launcher update swaps the launcher and restarts it, and
    /// each failure shows its text.
    /// </summary>
    private async Task RunUpdateAsync(bool repair)
    {
        if (Busy) return;
        Busy = true;
        cts = new CancellationTokenSource();
        var ct = cts.Token;
        HasError = false;
        ShowRetry = false;
        CanPlay = false;
        DetailText = "";
        Progress = 0;
        ProgressVisible = true;
        StatusText = L["Connecting"];
        try
        {
            state = services.LoadState();
            if (state.GameExe.Length > 0 && services.IsGameRunning(state.GameExe))
            {
                await GameRunningAsync(repair, ct);
                return;
            }
            StartProgress(new(UpdateStage.Connecting, 0, 0), "Downloading");
            UpdateResult result;
            try
            {
                result = await services.UpdateAsync(repair, new SyncProgressOf(p => { lock (progressLock) latest = p; }), ct);
            }
            finally
            {
                progressTimer.Stop();
            }
            if (result.LauncherUpdate is { } launcher)
            {
                StatusText = L["SelfUpdate"];
                long done = 0;
                StartProgress(new(UpdateStage.Downloading, 0, launcher.Size), "SelfUpdate");
                try
                {
                    await services.ApplySelfUpdateAsync(launcher, new SyncProgressOfLong(n =>
                    {
                        lock (progressLock) latest = new(UpdateStage.Downloading, done += n, launcher.Size);
                    }), ct);
                }
                finally
                {
                    progressTimer.Stop();
                }
                try
                {
                    services.RestartLauncher();
                    exit();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("restart failed: " + ex.Message);
                    Fail(L["RestartManually"], playable: false);
                }
                return;
            }
            state = services.LoadState();
            if (state.GameExe.Length > 0 || services.IsMac) gameExe = state.GameExe;
            bool changed = result.Downloaded > 0 || result.Removed > 0;
            // Sent here by the game as out of date while nothing newer is published yet.
            StatusText = changed ? L["Ready"] : StartedByGame ? L["ServerAhead"] : L["UpToDate"];
            DetailText = "";
            Progress = 100;
            ProgressVisible = false;
            VersionText = L["Version"] + " " + result.Manifest.Version;
            CanPlay = true;
            EnsureShortcut();
        }
        catch (UpdateException ex)
        {
            Trace.WriteLine($"update failed: {ex.Error}: {ex.Message}");
            bool playable = ex.Error == UpdateError.Offline && state.InstalledComplete && services.GameFileExists(gameExe);
            Fail(L[ex.Error switch
            {
                UpdateError.Offline => playable ? "ErrOfflinePlayable" : "ErrOffline",
                UpdateError.BadManifest => "ErrBadManifest",
                UpdateError.Download => "ErrDownload",
                UpdateError.FileInUse => "ErrFileInUse",
                UpdateError.AccessDenied => "ErrAccess",
                UpdateError.LocalIo => "ErrLocalIo",
                _ => "ErrUnknown",
            }], playable);
        }
        catch (OperationCanceledException)
        {
            Trace.WriteLine("update cancelled");
        }
        catch (Exception ex)
        {
            Trace.WriteLine("update failed: " + ex);
            Fail(L["ErrUnknown"], playable: false);
        }
        finally
        {
            Busy = false;
        }
    }

    /// <summary>
    /// Starts the progress timer from <paramref name="first"/> with the speed figures reset;
    /// downloads show the text under <paramref name="downloadingKey"/>.
    /// </summary>
    private void StartProgress(UpdateProgress first, string downloadingKey)
    {
        this.downloadingKey = downloadingKey;
        lock (progressLock) latest = first;
        speed = 0;
        speedBaseBytes = 0;
        speedClock.Restart();
        progressTimer.Start();
    }

    /// <summary>Progress that reports on the calling thread instead of posting to a captured context.</summary>
    private sealed class SyncProgressOf : IProgress<UpdateProgress>
    {
        private readonly Action<UpdateProgress> report;

        public SyncProgressOf(Action<UpdateProgress> report)
        {
            this.report = report;
        }

        /// <summary>
        /// The delegate runs synchronously on whichever thread calls Report.
        /// </summary>
        public void Report(UpdateProgress value) => report(value);
    }

    /// <summary>Byte-count progress that reports on the calling thread.</summary>
    private sealed class SyncProgressOfLong : IProgress<long>
    {
        private readonly Action<long> report;

        public SyncProgressOfLong(Action<long> report)
        {
            this.report = report;
        }

        public void Report(long value) => report(value);
    }
}
