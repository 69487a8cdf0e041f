/*
 * What the view models need from the machine: state files, the update pass, the feed, reports,
 * starting the game and the launcher, and the settings and uninstall work. LauncherServices is
 * the real one.
 */
using Launcher.Core;

namespace Launcher.App;

public interface ILauncherServices {
	bool IsMac { get; }
	bool UnderWine { get; }
	bool CanUninstall { get; }
	LauncherState LoadState();
	void SaveState(LauncherState state);
	Task<UpdateResult> UpdateAsync(bool repair, IProgress<UpdateProgress> progress, CancellationToken ct);
	Task<Manifest> LatestReleaseAsync(CancellationToken ct);
	Task ApplySelfUpdateAsync(ManifestFile launcher, IProgress<long> bytes, CancellationToken ct);
	void RestartLauncher();
	Task<LauncherFeed?> FetchFeedAsync(CancellationToken ct);
	Task SendErrorReportsAsync(CancellationToken ct);
	Task SendPerfReportsAsync(CancellationToken ct);
	Task SendUpdateReportsAsync(CancellationToken ct);
	bool IsGameRunning(string gameExe);
	bool GameFileExists(string relative);
	void StartGame(string gameExe);
	void Uninstall();
	bool CreateDesktopShortcut();
	void OpenUrl(string url);
	GameSettings LoadGameSettings();
	void SaveGameSettings(GameSettings settings);
}
