/*
 * Sets the screen, the feed and the news to given values without any update pass or fetch.
 */
namespace Launcher.App.ViewModels;

public sealed partial class MainViewModel
{
    internal void ShowStateForPreview(string status, string detail, double percent, bool canPlay,
        bool error, string version, Launcher.Core.LauncherFeed? previewFeed)
    {
        StatusText = status;
        DetailText = detail;
        Progress = percent;
        // An error state hides the bar and shows Retry, as Fail does.
        ProgressVisible = !error;
        CanPlay = canPlay;
        HasError = error;
        ShowRetry = error;
        VersionText = version;
        feed = previewFeed;
        newsLoaded = true;
        ServerOnline = previewFeed?.Status?.Online;
        RebuildNews();
    }
}
