/*
 * Backs the launcher's UI with real file, network and process work. The constructor picks the game
 * folder (the exe's folder on Windows, a per-user data folder or an override on macOS), and builds
 * one HttpClient shared by the update client, the feed fetch and every report sender. Each update
 * run's record is queued and sent at once, except a run that brings a launcher update: that record
 * waits in selfUpdateRun until ApplySelfUpdateAsync finishes it. So UpdateAsync has to come before
 * ApplySelfUpdateAsync for the record to exist. Crash and performance reports are posted one at a
 * time and stop at the first response that does not settle.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Launcher.Core;

namespace Launcher.App;

/// <summary>
/// <see cref="ILauncherServices"/> against the real <see cref="UpdateClient"/> and process APIs.
/// All the testable behaviour lives in Launcher.Core; this is plumbing.
/// </summary>
public sealed class LauncherServices : ILauncherServices {
	/// <summary>
	/// 60 s per request, also bounding each report POST beyond its own 10 s token.
	/// </summary>
	readonly HttpClient http;
	readonly UpdateClient client;
	readonly Updater updater;
	readonly ReportQueue updateReports;
	// Set when an update run brings a launcher update; ApplySelfUpdateAsync finishes and
	// queues that run.
	UpdateRecorder? selfUpdateRun;

	public string Root { get; }
	/// <summary>Path of the launcher binary itself, or null when it cannot be restarted
	/// (macOS, or an executable not named Launcher).</summary>
	public string? ExePath { get; }

	/// <summary>The macOS data folder; the game folder lives inside it.</summary>
	public static string MacDataDir => Path.Combine(
		Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Application Support", Branding.WindowTitle);

	/// <summary>
	/// The earlier data folder name; only MoveOldMacDataDir reads it.
	/// </summary>
	static string OldMacDataDir => Path.Combine(
		Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Application Support", "Garsalio2");

	/// <summary>Move the previous fork's data folder to the new name. Only acts when the old
	/// folder exists and the new one does not.</summary>
	static void MoveOldMacDataDir() {
		try {
			// If the move fails it is only logged, and the constructor then creates an empty
			// folder under MacDataDir.
			if (Directory.Exists(OldMacDataDir) && !Directory.Exists(MacDataDir)) Directory.Move(OldMacDataDir, MacDataDir);
		} catch (Exception e) {
			Trace.WriteLine("moving " + OldMacDataDir + " failed: " + e.Message);
		}
	}
	/// <summary>Whether this is macOS, and whether this is the Windows build running under Wine.</summary>
	public bool IsMac { get; } = OperatingSystem.IsMacOS();
	public bool UnderWine { get; } = DetectWine();

	public LauncherServices() {
		ExePath = Environment.ProcessPath;
		if (IsMac) {
			// M2_LAUNCHER_ROOT picks the game folder; without it the folder sits in MacDataDir.
			if (Environment.GetEnvironmentVariable("M2_LAUNCHER_ROOT") is not { Length: >0 }) MoveOldMacDataDir();
			Root = Environment.GetEnvironmentVariable("M2_LAUNCHER_ROOT") is { Length: >0 } over
				? Path.GetFullPath(over)
				: Path.Combine(MacDataDir, "game");
			Directory.CreateDirectory(Root);
			// Gives Root exactly one trailing separator: "/u/game/" and "/u/game" both become
			// "/u/game/".
			Root = Path.TrimEndingDirectorySeparator(Root) + Path.DirectorySeparatorChar;
			ExePath = null;
		} else {
			Root = AppContext.BaseDirectory;
		}
		// A renamed binary such as "MyLauncher.exe" clears ExePath, which turns off restart,
		// shortcut creation and old-file cleanup; "launcher.exe" still matches.
		if (ExePath is not null && !string.Equals(Path.GetFileNameWithoutExtension(ExePath), "Launcher",
				StringComparison.OrdinalIgnoreCase))
			ExePath = null;
		http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
		http.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(
			"Launcher",
			typeof(LauncherServices).Assembly.GetName().Version?.ToString(3) ?? "1"));

		// M2_LAUNCHER_MIRROR replaces the built-in mirror list.
		string? mirror = Environment.GetEnvironmentVariable("M2_LAUNCHER_MIRROR");
		var mirrors = (mirror is { Length: >0 } ? new[] { mirror } : Branding.Mirrors)
			.Select(u => new Uri(u.EndsWith('/') ? u : u + "/")).ToList();
		// M2_LAUNCHER_KEYS replaces the release keys with its comma-separated Base64 entries.
		string? keyList = Environment.GetEnvironmentVariable("M2_LAUNCHER_KEYS");
		var keys = (keyList is { Length: >0 } ? keyList.Split(',') : Branding.PublicKeys)
			.Select(Convert.FromBase64String).ToList();
		client = new UpdateClient(http, mirrors, keys, Branding.Product);
		updater = new Updater(client, Root, IsMac);
		updateReports = new ReportQueue(Root, UpdateReports.QueueName, 20);
		// Whatever a previous self-update left behind. Harmless the rest of the time.
		if (ExePath is not null) SelfUpdater.CleanupOld(ExePath);
	}

	public LauncherState LoadState() => LauncherState.Load(Root);
	public void SaveState(LauncherState state) => state.Save(Root);

	public Task<UpdateResult> UpdateAsync(bool repair, IProgress<UpdateProgress> progress, CancellationToken ct)
	{
		// The finally block queues the run's record on success, failure and cancellation alike.
		return Task.Run(async () => {
			UpdateResult? result = null;
			try {
				result = await updater.RunAsync(repair, ExePath, progress, ct);
				return result;
			} finally {
				// result is still null when RunAsync throws, so a failed run always goes through
				// QueueUpdateReport.
				if (result?.LauncherUpdate is not null) {
					// The run is finished and queued by ApplySelfUpdateAsync.
					selfUpdateRun = updater.LastRun;
				} else {
					QueueUpdateReport(updater.LastRun);
				}
			}
		}, ct);
	}
	/// <summary>The latest release manifest, without downloading anything.</summary>
	public Task<Manifest> LatestReleaseAsync(CancellationToken ct) =>
		Task.Run(() => updater.LatestAsync(ct), ct);

	/// <summary>The launcher's own update, through <see cref="SelfUpdater"/>. The pending update
	/// run is finished with the outcome and queued without sending.</summary>
	public Task ApplySelfUpdateAsync(ManifestFile launcher, IProgress<long> bytes, CancellationToken ct) =>
		Task.Run(async () => {
			var run = Interlocked.Exchange(ref selfUpdateRun, null);
			try {
				// The whole update lives in SelfUpdater; this method only maps failures onto the
				// record.
				await SelfUpdater.ApplyAsync(client, launcher, ExePath, Root, null, bytes, ct, run);
			} catch (UpdateException e) {
				// Each failure kind is written to the record and then rethrown unchanged to the
				// caller.
				run?.Finish(UpdateRecorder.OutcomeOf(e.Error));
				throw;
			} catch (OperationCanceledException) {
				run?.Finish("cancelled");
				throw;
			} catch {
				run?.Finish("error");
				throw;
			} finally {
				// Queued even on success; the record is sent by a later SendUpdateReportsAsync
				// call.
				QueueUpdateReport(run, false);
			}
		}, ct);

	void QueueUpdateReport(UpdateRecorder? run, bool sendNow = true) {
		if (run is null || string.IsNullOrEmpty(Branding.UpdateReportUrl)) return;
		try {
			UpdateReports.Enqueue(updateReports, run.ToSummary(), DateTime.UtcNow);
			// Fire-and-forget; errors are logged inside SendUpdateReportsAsync.
			if (sendNow) _ = Task.Run(() => SendUpdateReportsAsync(CancellationToken.None));
		} catch (Exception e) {
			Trace.WriteLine("update report not queued: " + e.Message);
		}
	}

	/// <summary>Delivers queued update records. Best effort: a failure is logged and the
	/// records stay queued.</summary>
	public async Task SendUpdateReportsAsync(CancellationToken ct) {
		if (string.IsNullOrEmpty(Branding.UpdateReportUrl)) return;
		try {
			await updateReports.SendAsync(http, Branding.UpdateReportUrl, UpdateReports.MaxPerSend, UpdateReports.PerRequest, ct);
		} catch (Exception e) {
			Trace.WriteLine("update report send failed: " + e.Message);
		}
	}

	/// <summary>Starts a fresh launcher process. Used after the updater rewrites
	/// the launcher — see ExePath.</summary>
	public void RestartLauncher() {
		if (ExePath is null) return;
		// Released first so the new process's Main can take the lock without its 15 s wait.
		Program.ReleaseSingleInstance();
		// A start the OS refuses is retried up to three times, a second apart.
		for (int attempt = 1; ; attempt++) {
			try {
				Process.Start(new ProcessStartInfo(ExePath) { UseShellExecute = false, WorkingDirectory = Root });
				break;
			} catch (Win32Exception e) when (attempt < 4) {
				Trace.WriteLine($"restart attempt {attempt} failed ({e.NativeErrorCode}), retrying");
				Thread.Sleep(1000);
			}
		}
	}

	/// <summary>Fetch the hosted feed within 8 s; a timeout or cancellation gives null.</summary>
	public async Task<LauncherFeed?> FetchFeedAsync(CancellationToken ct) {
		using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
		// The linked source ends at the caller's cancellation or after 8 s; both land in the catch
		// below and give null.
		cts.CancelAfter(TimeSpan.FromSeconds(8));
		try {
			return await LauncherFeed.FetchAsync(http, new Uri(Branding.FeedUrl), TimeSpan.FromSeconds(8), cts.Token);
		} catch (OperationCanceledException) {
			return null;
		}
	}

	/// <summary>Whether a copy of the client from this install is running.</summary>
	public bool IsGameRunning(string gameExe) {
		// Example: "x64/game.exe" looks for processes named "game" whose image is
		// Root/x64/game.exe.
		string name = Path.GetFileNameWithoutExtension(gameExe);
		string wanted = Path.GetFullPath(Path.Combine(Root, gameExe));
		foreach (var p in Process.GetProcessesByName(name)) {
			using (p) {
				try {
					// A process whose MainModule is null does not match.
					if (string.Equals(p.MainModule?.FileName, wanted, StringComparison.OrdinalIgnoreCase)) return true;
				} catch (Exception e) when (
					e is Win32Exception or InvalidOperationException or NotSupportedException) {
					// A same-named process whose path cannot be read counts as running.
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>Wine's ntdll exports wine_get_version; Windows' does not.</summary>
	static bool DetectWine() {
		if (!OperatingSystem.IsWindows()) return false;
		try {
			// Run once, to set UnderWine; any load failure counts as not Wine.
			return NativeLibrary.TryGetExport(NativeLibrary.Load("ntdll.dll"), "wine_get_version", out _);
		} catch (Exception) {
			return false;
		}
	}

	public bool GameFileExists(string relative) {
		// An ArgumentException or IOException from resolving or probing the path counts as absent.
		try { return File.Exists(SafePath.Resolve(Root, relative)); }
		catch (Exception e) when (e is ArgumentException or IOException) { return false; }
	}

	/// <summary>The executable a manifest is played with, chosen by platform.</summary>
	public string GameExeFor(Manifest manifest) => manifest.GameExeFor(IsMac);

	/// <summary>Launch the client. The exe name is joined against this launcher's own
	/// install folder and nothing else.</summary>
	public void StartGame(string gameExe) {
		// Resolved before the platform split, so both branches start from the same full path.
		string full = SafePath.Resolve(Root, gameExe);
		if (IsMac) {
			StartMacGame(full);
			return;
		}
		// Only an .exe is started.
		if (!string.Equals(Path.GetExtension(full), ".exe", StringComparison.OrdinalIgnoreCase))
			throw new InvalidOperationException(gameExe + " is not an .exe");
		try {
			// A locale file that cannot be rewritten is logged and the game starts anyway.
			if (GameSettings.NormalizeLocale(Root)) Trace.WriteLine("locale.cfg updated to the current code page");
		} catch (Exception e) when (e is IOException or UnauthorizedAccessException) {
			Trace.WriteLine("locale.cfg not updated: " + e.Message);
		}
		// Off Windows a downloaded client carries no execute bit, and the shell would not run it.
		if (!OperatingSystem.IsWindows())
			File.SetUnixFileMode(full, File.GetUnixFileMode(full) | UnixFileMode.UserExecute);
		Process.Start(new ProcessStartInfo(full) { UseShellExecute = true, WorkingDirectory = Root })?.Dispose();
	}

	/// <summary>The Mac client: must live under the mac/ folder, is made executable and started
	/// directly with the game folder as its --dir argument.</summary>
	void StartMacGame(string full) {
		string macDir = Path.Combine(Root, "mac") + Path.DirectorySeparatorChar;
		// With Root "/u/game/", "/u/game/mac/client" passes and "/u/game/macx/client" fails,
		// because the prefix includes the separator.
		if (!full.StartsWith(macDir, StringComparison.Ordinal))
			throw new InvalidOperationException(full + " is not the Mac game");
		// Adds execute for user, group and others, keeping the other bits already set.
		if (!OperatingSystem.IsWindows())
			File.SetUnixFileMode(full, File.GetUnixFileMode(full) |
				UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute);
		try {
			if (GameSettings.NormalizeLocale(Root)) Trace.WriteLine("locale.cfg updated to the current code page");
		} catch (Exception e) when (e is IOException or UnauthorizedAccessException) {
			Trace.WriteLine("locale.cfg not updated: " + e.Message);
		}
		var psi = new ProcessStartInfo(full) { UseShellExecute = false, WorkingDirectory = Root };
		psi.ArgumentList.Add("--dir");
		psi.ArgumentList.Add(Root);
		// Process.Start may return null; the handle is not kept.
		Process.Start(psi)?.Dispose();
	}

	// Uninstalling is offered on macOS only; it deletes the data folder when the game folder
	// is the default one, otherwise the game folder itself.
	public bool CanUninstall => IsMac;
	public string UninstallTarget {
		get {
			string outer = Path.TrimEndingDirectorySeparator(Root);
			// The default folder .../game maps to its parent MacDataDir; an override folder is
			// deleted as itself.
			return outer == Path.Combine(MacDataDir, "game") ? MacDataDir : outer;
		}
	}

	/// <summary>Delete this build's own data folder and everything in it. Refuses a folder that
	/// is neither MacDataDir nor holds a .launcher folder; a symlink is removed itself, never
	/// what it points at.</summary>
	public void Uninstall() {
		if (!CanUninstall) throw new InvalidOperationException("uninstall is only offered on macOS");
		string target = UninstallTarget;
		// MacDataDir is accepted as it is; any other target has to contain .launcher.
		if (target != MacDataDir && !Directory.Exists(Path.Combine(target, ".launcher"))) {
			throw new InvalidOperationException(target + " is not a game folder");
		}
		Trace.WriteLine("uninstall: deleting " + target);
		var info = new DirectoryInfo(target);
		// A missing target is left alone and no error is raised.
		if (info.LinkTarget is not null) info.Delete();
		else if (info.Exists) info.Delete(true);
	}

	/// <summary>Sends collected crash reports one by one. A 2xx, or a 4xx other than 429, settles
	/// a report; anything else stops until the next call. Failures are logged, never thrown.</summary>
	public async Task SendErrorReportsAsync(CancellationToken ct) {
		if (string.IsNullOrEmpty(Branding.ErrorReportUrl)) return;
		try {
			var state = LoadState();
			var sent = ErrorReportState.Load(Root);
			// ErrorReports.Collect runs off the calling thread; sent lets it skip reports already
			// settled.
			var reports = await Task.Run(() => ErrorReports.Collect(Root, sent), ct);
			if (reports.Count == 0) return;
			string exeKind = ErrorReports.ExeKind(state.LastPlayedExe);
			string os = RuntimeInformation.OSDescription;
			bool wine = IsWine();
			foreach (var report in reports) {
				byte[] body = ErrorReports.ToJson(report, sent.InstallId, exeKind, state.Version, state.LastSerial, os, wine);
				using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
				// Each report gets its own 10 s limit; a timeout throws and is logged below,
				// ending the batch.
				cts.CancelAfter(TimeSpan.FromSeconds(10));
				using var content = new ByteArrayContent(body);
				content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
				using var response = await http.PostAsync(Branding.ErrorReportUrl, content, cts.Token);
				int status = (int)response.StatusCode;
				// Examples: 204 and 404 settle; 429, 500 and 302 do not.
				bool settled = status >= 400 ? status < 500 && status != 429 : status >= 200 && status < 300;
				// Reports after an unsettled one wait for the next call.
				if (!settled) return;
				sent.Remember(report.Key);
				// Saved after each report, so a later failure does not cause earlier ones to be
				// sent again.
				sent.Save(Root);
			}
		} catch (Exception e) {
			Trace.WriteLine("error report failed: " + e.Message);
		}
	}

	/// <summary>Sends the game's performance files one by one, removing each settled file; same
	/// rules as <see cref="SendErrorReportsAsync"/>.</summary>
	public async Task SendPerfReportsAsync(CancellationToken ct) {
		if (string.IsNullOrEmpty(Branding.PerfReportUrl)) return;
		try {
			var items = await Task.Run(() => PerfReports.Collect(Root), ct);
			if (items.Count == 0) return;
			var state = LoadState();
			string installId = PerfReportState.Load(Root).InstallId;
			string os = RuntimeInformation.OSDescription;
			bool wine = IsWine();
			foreach (var item in items) {
				// The kind is derived from the file's own exe and the configured game exe.
				byte[] body = PerfReports.ToJson(item.File, installId, PerfReports.ExeKind(item.File.Exe, state.GameExe),
					state.Version, state.LastSerial, os, wine);
				using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
				cts.CancelAfter(TimeSpan.FromSeconds(10));
				using var content = new ByteArrayContent(body);
				content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
				using var response = await http.PostAsync(Branding.PerfReportUrl, content, cts.Token);
				int status = (int)response.StatusCode;
				bool settled = status >= 400 ? status < 500 && status != 429 : status >= 200 && status < 300;
				if (!settled) return;
				// The file is deleted only after its response settles; unsettled files remain for
				// the next call.
				PerfReports.Remove(item.Path);
			}
		} catch (Exception e) {
			Trace.WriteLine("perf report failed: " + e.Message);
		}
	}

	/// <summary>
	/// The same export probe as DetectWine, done again on each call.
	/// </summary>
	static bool IsWine() {
		if (!OperatingSystem.IsWindows()) return false;
		try {
			return NativeLibrary.TryGetExport(NativeLibrary.Load("ntdll.dll"), "wine_get_version", out _);
		} catch (Exception) {
			return false;
		}
	}

	/// <summary>Put a Desktop shortcut to the launcher, Windows only. True when one exists.</summary>
	public bool CreateDesktopShortcut() {
		// No shortcut is made on macOS, for a renamed binary, or off Windows.
		if (ExePath is null || !OperatingSystem.IsWindows()) return false;
		var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
		if (desktop.Length == 0) return false;
		var link = Path.Combine(desktop, Branding.WindowTitle + ".lnk");
		// An existing link is never overwritten and counts as success.
		if (File.Exists(link)) return true; // already made this, or one by hand
		Shortcut.Create(link, ExePath, Root, Branding.WindowTitle);
		return true;
	}

	public void OpenUrl(string url) {
		// A link that LauncherFeed.WebLink does not accept (it returns null) is dropped without
		// opening anything.
		var safe = LauncherFeed.WebLink(url);
		if (safe is not null)
			Process.Start(new ProcessStartInfo(safe) { UseShellExecute = true });
	}
	public GameSettings LoadGameSettings() => GameSettings.Load(Root);
	public void SaveGameSettings(GameSettings settings) => settings.Save(Root);
}
