/*
 * Screen helpers for the update pass: Fail sets the final error or retry screen, and ShowProgress,
 * run by the UI timer, turns the latest worker report into status, bar and detail text, using
 * UpdateSpeed, Percent and Mb for the numbers.
 */
using Launcher.Core;

namespace Launcher.App.ViewModels;

public sealed partial class MainViewModel
{
    /// <summary>
    /// playable true keeps Play enabled beside the message; false disables it and marks an error.
    /// </summary>
    private void Fail(string message, bool playable)
    {
        StatusText = message;
        DetailText = "";
        HasError = !playable;   // an event being played is not an error; offer Retry either way
        ShowRetry = true;
        ProgressVisible = false;
        CanPlay = playable;
    }

    private void ShowProgress()
    {
        // Called from the UI timer; `latest` is written under the lock by the download worker.
        UpdateProgress p;
        lock (progressLock) p = latest;
        // Connecting changes only the status, leaving the bar and detail from before.
        switch (p.Stage)
        {
            case UpdateStage.Connecting:
                StatusText = L["Connecting"];
                break;
            case UpdateStage.Checking:
                StatusText = L["Checking"];
                // 250 of 1000 files gives 25; a zero total keeps the bar at 0 instead of dividing
                // by zero.
                Progress = p.Total > 0 ? 100.0 * p.Done / p.Total : 0;
                DetailText = Percent(p) ?? "";
                break;
            case UpdateStage.Downloading:
                StatusText = L[downloadingKey];
                Progress = p.Total > 0 ? 100.0 * p.Done / p.Total : 0;
                UpdateSpeed(p.Done);
                // The speed part is left off until a first sample exists.
                DetailText = $"{Mb(p.Done)} / {Mb(p.Total)}" + (speed > 0 ? $" · {Mb((long)speed)}/s" : "");
                break;
            case UpdateStage.Finishing:
            case UpdateStage.Done:
                StatusText = L["Finishing"];
                Progress = 100;
                DetailText = "";
                break;
        }
    }

    /// <summary>Smoothed download speed, sampled at most once a second.</summary>
    private void UpdateSpeed(long done)
    {
        double seconds = speedClock.Elapsed.TotalSeconds;
        if (seconds < 1) return;
        double current = (done - speedBaseBytes) / seconds;
        // 3 MB over 1.5 s gives 2 MB/s as the first value; a next sample of 4 MB/s becomes 0.7×2 +
        // 0.3×4 = 2.6 MB/s.
        speed = speed <= 0 ? current : speed * 0.7 + current * 0.3;
        speedBaseBytes = done;
        speedClock.Restart();
    }

    /// <summary>Whole percent of the progress, with the sign in front for Turkish.</summary>
    private string Percent(UpdateProgress p)
    {
        if (p.Total <= 0) return "";
        // Integer division truncates: 999 of 1000 shows 99, not 100.
        long percent = 100 * p.Done / p.Total;
        return l.Language == "tr" ? $"%{percent}" : $"{percent}%";
    }

    private string Mb(long bytes)
    {
        double mb = bytes / 1048576.0;
        // Under 100 MB one decimal is kept (52428800 bytes gives 50.0 MB); from 100 MB on it is
        // whole, with the decimal sign of the launcher's culture.
        return mb.ToString(bytes >= 100L * 1048576 ? "0" : "0.0", l.Culture) + " MB";
    }
}
