/*
 * Keeps one launcher running per install folder, then runs the desktop app. Main waits for a
 * calling game when asked to, and takes a session-local named mutex keyed on the install path.
 * When the lock stays busy it closes windowless copies of the same exe from the same folder, then
 * waits again. Exit paths go through an exit watchdog that forces the process down if shutdown
 * stalls. Branding holds the fork constants the services read, and Log writes a size-capped text
 * file that trace output is routed into.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Avalonia;
using Avalonia.Media;

namespace Launcher.App;

/// <summary>Every fork constant in one place so the next copy is a one-file change.</summary>
public static class Branding {
	/// <summary>
	/// Also used in the single-instance mutex name.
	/// </summary>
	public const string Product = "norvitecmt2";
	public const string LogoText = "NORVITEC";
	public const string LogoBadge = "MT2";
	public const string WindowTitle = "NorvitecMT2";
	public const string DefaultGameExe = "norvitecmt2.exe";
	public const string Client64Exe = "x64/Metin2Release_x64.exe";

	/// <summary>The portal the feed and reports go to; M2_LAUNCHER_PORTAL replaces it.</summary>
	static readonly string Portal = Environment.GetEnvironmentVariable("M2_LAUNCHER_PORTAL") is { Length: >0 } portal
		? portal.TrimEnd('/') + "/" : "https://game-portal.example/";

	/// <summary>The hosted launcher feed.</summary>
	public static readonly string FeedUrl = Portal + "api/launcher.json";

	/// <summary>Where crash reports are POSTed. Empty disables the sender.</summary>
	public static readonly string ErrorReportUrl = Portal + "api/hata";

	/// <summary>Where the game's performance files are POSTed. Empty disables the sender.</summary>
	public static readonly string PerfReportUrl = Portal + "api/performans";

	/// <summary>Where update records are POSTed. Empty disables the sender.</summary>
	public static readonly string UpdateReportUrl = Portal + "api/indirme";

	/// <summary>The site links. Every link is opened through
	/// <see cref="Launcher.Core.LauncherFeed.WebLink"/>.</summary>
	public const string SiteUrl = "https://game-portal.example/";
	public const string RegisterUrl = "https://game-portal.example/kayit";
	public const string NewsUrl = "https://game-portal.example/haberler";
	public const string SupportUrl = "https://game-portal.example/destek";
	public const string PrivacyUrl = "https://game-portal.example/yasal/kvkk";
	/// <summary>The server's Discord; empty when there is none.</summary>
	public const string DiscordUrl = "";
	/// <summary>
	/// Pairs of executable path relative to the install folder and a display name; Client64Exe
	/// supplies the fourth entry's path.
	/// </summary>
	public static readonly (string File, string Key)[] Clients = {
		("", "Client32"),
		("Metin2Release_D3D8.exe", "ClientD3D8"),
		("Metin2Release_D3D9.exe", "ClientD3D9"),
		(Client64Exe, "Client64"),
		("Metin2Release_bgfx.exe", "ClientBgfx"),
		("x64/Metin2Release_x64_bgfx.exe", "ClientBgfx64"),
	};
	/// <summary>Whether a picked executable is a bgfx build, which needs Direct3D 11 capable
	/// graphics.</summary>
	public static bool NeedsD3D11(string exe) =>
		exe.EndsWith("_bgfx.exe", StringComparison.OrdinalIgnoreCase);
	/// <summary>
	/// LauncherServices appends a trailing '/' to any entry that lacks one before turning it into a
	/// Uri.
	/// </summary>
	public static readonly string[] Mirrors = {
		"https://dl.game-portal.example/stable/",
		"https://mirror.game-portal.example/stable/",
	};
	/// <summary>
	/// Base64 entries, decoded in the LauncherServices constructor; an entry that is not valid
	/// Base64 throws there and stops the services from being built.
	/// </summary>
	public static readonly string[] PublicKeys = {
		// Keys accepted for release signatures.
		"HaTm6PjqEQ7FtaP4zIhvLN20Uk/+UHyvbX+Oki+kR7E=",
	};
}

public static class Program {
	/// <summary>
	/// Held for the process lifetime; created in Main and released through ReleaseSingleInstance.
	/// </summary>
	static Mutex? single;
	/// <summary>
	/// Whether this process holds the mutex; cleared before release so a second release is a no-op.
	/// </summary>
	static bool owned;

	/// <summary>True only in the process that actually runs the app; the exit watchdog is
	/// armed only there.</summary>
	static bool realApp;
	/// <summary>
	/// 0 until the watchdog is armed, then 1; an int so Interlocked.Exchange can flip it once
	/// across threads.
	/// </summary>
	static int watchdogArmed;

	[STAThread]
	public static int Main(string[] args) {
		// Set before anything else so only a process that entered Main can be force-exited by the
		// watchdog.
		realApp = true;
		// --after-game: started by a running game; wait for it to close before taking the lock.
		WaitForGame(args);
		try {
			// The mutex is created unowned, so ownership is taken only through Acquire.
			single = new Mutex(false, MutexName(AppContext.BaseDirectory));
		} catch (UnauthorizedAccessException) {
			// The lock exists but cannot be opened by this account.
			return 0;
		}
		// Up to 15 s for a closing instance, then a stuck-copy sweep and 10 s more; at most about
		// 25 s of waiting before giving up.
		owned = Acquire(TimeSpan.FromSeconds(15));
		if (!owned && CloseStuckInstances()) {
			// A windowless copy of this exe from this folder held the lock and was closed.
			owned = Acquire(TimeSpan.FromSeconds(10));
		}
		// Another live instance keeps the lock; this copy exits quietly with 0.
		if (!owned) return 0;
		try {
			return BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
		} catch (Exception e) {
			Log.Write("fatal: " + e);
			throw;
		} finally {
			// Runs after the UI loop ends or throws; a no-op when RestartLauncher already released
			// the lock.
			ReleaseSingleInstance();
		}
	}

	const string AfterGame = "--after-game";

	/// <summary>True when this process was started by the game with its pid.</summary>
	public static bool StartedByGame { get; private set; }

	/// <summary>
	/// Null unless a valid flag and pid were given; otherwise a line describing the wait, for
	/// others to log.
	/// </summary>
	public static string? StartNote { get; private set; }

	/// <summary>Only the flag and the pid after it mean anything; the wait is capped at 20 s.</summary>
	static void WaitForGame(string[] args) {
		int i = Array.IndexOf(args, AfterGame);
		// Example: { "--after-game", "1234" } gives pid 1234; a trailing flag, "abc" or "0"
		// returns without waiting or setting StartedByGame.
		if (i < 0 || i + 1 >= args.Length || !int.TryParse(args[i + 1], out int gamePid) || gamePid <= 0) return;
		StartedByGame = true;
		var sw = Stopwatch.StartNew();
		// Stays true when the lookup throws, so a pid that is already gone is reported as closed.
		bool closed = true;
		try {
			using var game = Process.GetProcessById(gamePid);
			closed = game.WaitForExit(20000);
		} catch (ArgumentException) {
			// Already gone.
		} catch (Win32Exception) {
			// No access to that process.
		} catch (InvalidOperationException) {
			// Exited while being looked at.
		}
		StartNote = "started by the game (pid " + gamePid + ", refused as out of date); " +
			"waited " + sw.ElapsedMilliseconds + " ms, game " + (closed ? "closed" : "still running");
	}

	/// <summary>Wait up to <paramref name="wait"/> for the single-instance lock.</summary>
	static bool Acquire(TimeSpan wait) {
		try {
			// Returns false on timeout; a mutex already held by this thread is also granted by
			// WaitOne.
			return single!.WaitOne(wait);
		} catch (AbandonedMutexException) {
			// A previous instance died without releasing; ownership transfers to this caller.
			return true;
		}
	}

	/// <summary>Give up the single-instance lock, so a fresh launcher can come up.</summary>
	public static void ReleaseSingleInstance() {
		if (!owned) return;
		owned = false;
		// ReleaseMutex throws ApplicationException when the calling thread does not own the mutex;
		// that is swallowed.
		try { single!.ReleaseMutex(); } catch (ApplicationException) { }
	}

	/// <summary>
	/// Close other processes of this exe from this folder in this session that have no window.
	/// Returns whether any was closed.
	/// </summary>
	static bool CloseStuckInstances() {
		// Trimmed so it compares equal to Path.GetDirectoryName, which returns no trailing
		// separator.
		var root = Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory);
		using var self = Process.GetCurrentProcess();
		bool closed = false;
		foreach (var p in Process.GetProcessesByName(self.ProcessName)) {
			using (p) {
				// Never ourselves, never another session's processes.
				try {
					if (p.Id == self.Id || p.SessionId != self.SessionId) continue;
					// MainModule can be null, or fail for a process we may not read.
					var path = p.MainModule?.FileName;
					// Only copies from this install folder, compared case-insensitively, are
					// candidates.
					if (path == null || !string.Equals(Path.GetDirectoryName(path), root, StringComparison.OrdinalIgnoreCase)) continue;
					// A window means a person may be using it.
					if (p.MainWindowHandle != nint.Zero) continue;
					p.Kill();
					// The kill is asynchronous; waiting up to 5 s gives the mutex a chance to be
					// abandoned before Main retries.
					p.WaitForExit(5000);
					closed = true;
				} catch (Exception e) when (
					e is Win32Exception or InvalidOperationException or NotSupportedException) {
					// Already exited or not ours to touch.
				}
			}
		}
		return closed;
	}

	/// <summary>
	/// Arms the exit watchdog, then runs <paramref name="shutdown"/>.
	/// </summary>
	public static void Exit(Action shutdown) {
		ArmExitWatchdog();
		shutdown();
	}

	/// <summary>
	/// Forces the process to exit 3 s from now, once per process and only in the real app.
	/// </summary>
	public static void ArmExitWatchdog() {
		// Exchange returns the old value, so only the first caller sees 0 and starts the timer;
		// later calls and processes that never entered Main return at once.
		if (!realApp || Interlocked.Exchange(ref watchdogArmed, 1) == 1) return;
		_ = System.Threading.Tasks.Task.Run(async () => {
			await System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(3)).ConfigureAwait(false);
			Log.Write("exit: forced after shutdown did not finish");
			Environment.Exit(0);
		});
	}

	/// <summary>Instance key for the single-instance mutex, keyed on the install path:
	/// two folders are two installs and may each run their own.</summary>
	internal static string MutexName(string root) {
		// Full path upper-cased so "C:\Games\X" and "c:\games\x" hash to the same name.
		var bytes = Encoding.UTF8.GetBytes(Path.GetFullPath(root).ToUpperInvariant());
		// "Local\" scopes the mutex to the logon session; the first 16 hex characters are 64 bits
		// of the SHA-256 hash.
		return "Local\\" + Branding.Product + "-launcher-" + Convert.ToHexStringLower(SHA256.HashData(bytes))[..16];
	}

	public static AppBuilder BuildAvaloniaApp() =>
		AppBuilder.Configure<App>().UsePlatformDetect().WithEmbeddedFonts().LogToTrace();

	/// <summary>
	/// The app's UI font is the embedded Barlow.
	/// </summary>
	public static AppBuilder WithEmbeddedFonts(this AppBuilder builder) =>
		builder.With(new FontManagerOptions {
			DefaultFamilyName = "avares://Launcher/Assets/Fonts#Barlow",
		});
}

/// <summary>
/// Plain-text log at <code>&lt;root&gt;/.launcher/launcher.log</code>, deleted once past 512 KB.
/// </summary>
public static class Log {
	/// <summary>
	/// Serializes appends from UI, background and trace threads.
	/// </summary>
	static readonly object Gate = new();
	/// <summary>
	/// Null before Open, or after Open failed; Write then does nothing.
	/// </summary>
	static string? path;

	public static void Open(string root) {
		try {
			var dir = Path.Combine(root, ".launcher");
			Directory.CreateDirectory(dir);
			path = Path.Combine(dir, "launcher.log");
			// 512 * 1024 = 524,288 bytes; a larger log is removed whole, and appends start a fresh
			// file.
			if (File.Exists(path) && new FileInfo(path).Length > 512 * 1024) File.Delete(path);
			// Routes Trace.WriteLine calls from the rest of the app into this file.
			Trace.Listeners.Add(new LogListener());
			Write("start " + typeof(Log).Assembly.GetName().Version);
		} catch (Exception e) when (e is IOException or UnauthorizedAccessException) {
			path = null;
		}
	}

	/// <summary>Trace lines starting with "[" are left out; everything else is written to the log.</summary>
	sealed class LogListener : TraceListener {
		/// <summary>
		/// Partial writes are dropped; only whole lines are logged.
		/// </summary>
		public override void Write(string? message) { }
		public override void WriteLine(string? message) {
			if (message != null && !message.StartsWith("[", StringComparison.Ordinal)) Log.Write(message);
		}
	}

	public static void Write(string message) {
		if (path == null) return;
		lock (Gate) {
			// Timestamps are UTC with milliseconds; an append that fails is lost without an error.
			try { File.AppendAllText(path, DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ") + " " + message + Environment.NewLine); }
			catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
		}
	}
}
