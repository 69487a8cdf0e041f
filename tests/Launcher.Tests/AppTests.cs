/*
 * Runs the launcher's app layer against one shared TestServer. A module initializer points the
 * portal, mirror and trusted-key settings at that server before any test runs. Each test's
 * constructor then wipes the launcher's output from the test binary folder and resets the server
 * to a one-file release at serial 1. The tests build LauncherServices and view models, drive a
 * start, retry, save or report send, and check the visible text, the files on disk and the report
 * bodies the server recorded. ReportsTo polls for those bodies, so a report that lands after the
 * awaited call still counts.
 */
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using Avalonia;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Launcher.App;
using Launcher.App.ViewModels;
using Launcher.Core;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(Launcher.Tests.AppTests))]

namespace Launcher.Tests;

/// <summary>The app as Program and App join it: LauncherServices on its own folder, pointed at the
/// tests' portal and mirror through the launcher's settings.</summary>
public sealed class AppTests
{
    /// <summary>
    /// Static and shared by every test, so the module initializer can read its Url, Mirror and
    /// PublicKey before any test; the constructor resets its mutable state per test.
    /// </summary>
    static readonly TestServer Portal = new();

    /// <summary>
    /// Runs when the test assembly loads, so the three variables are set before the first
    /// LauncherServices is built.
    /// </summary>
    [ModuleInitializer]
    internal static void PointTheLauncherHere()
    {
        Environment.SetEnvironmentVariable("M2_LAUNCHER_PORTAL", Portal.Url);
        Environment.SetEnvironmentVariable("M2_LAUNCHER_MIRROR", Portal.Mirror.ToString());
        // The trusted key is the server's public key from construction; a test that replaced
        // Portal.Key would make every manifest fail to verify.
        Environment.SetEnvironmentVariable("M2_LAUNCHER_KEYS", Convert.ToBase64String(Portal.PublicKey));
    }

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App.App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    /// <summary>
    /// LauncherServices is built without a folder, and the asserts read the game, config and state
    /// files from here, so this folder is the install under test.
    /// </summary>
    static readonly string Root = AppContext.BaseDirectory;

    public AppTests()
    {
        // The config name is cleared both as a folder and as a file, because the settings test
        // leaves a folder under that name to force a failing save; File.Delete on a missing file
        // does not throw.
        foreach (var dir in new[] { ".launcher", "logs", "perf", GameSettings.ConfigName })
            if (Directory.Exists(Path.Combine(Root, dir))) Directory.Delete(Path.Combine(Root, dir), true);
        foreach (var file in new[] { "syserr.txt", "norvitecmt2.exe", "norvitecmt2", GameSettings.ConfigName })
            File.Delete(Path.Combine(Root, file));
        // Baseline release: one game file whose content is "game", serial 1, reports answered 204,
        // none recorded.
        Portal.Files.Clear();
        Portal.Files["norvitecmt2.exe"] = Encoding.UTF8.GetBytes("game");
        Portal.GameExe = "norvitecmt2.exe";
        Portal.Serial = 1;
        Portal.ReportStatus = 204;
        Portal.Reports.Clear();
    }

    /// <summary>
    /// Polls up to 100 times at 50 ms (about 5 s) until count bodies have reached path, then
    /// returns all of them; on timeout it returns fewer and the caller's assert fails.
    /// </summary>
    static async Task<List<string>> ReportsTo(string path, int count)
    {
        for (int i = 0; i < 100 && Portal.Reports.Count(r => r.Path == path) < count; i++) await Task.Delay(50);
        return Portal.Reports.Where(r => r.Path == path).Select(r => r.Body).ToList();
    }

    [AvaloniaFact]
    public async Task TheUpdatePass_EndsOnAPlayableScreen_AndRetryWithoutTheMirrorSaysOffline()
    {
        // Serial 1 gives version "1.0.1", and the feed holds exactly one news item.
        var vm = new MainViewModel(new LauncherServices(), () => { });
        await vm.StartAsync();

        Assert.True(vm.CanPlay);
        Assert.Equal(vm.L["Ready"], vm.StatusText);
        Assert.Equal(vm.L["Version"] + " 1.0.1", vm.VersionText);
        Assert.Equal("game", File.ReadAllText(Path.Combine(Root, "norvitecmt2.exe")));
        Assert.Equal("Winter event", Assert.Single(vm.News).Title);
        // The report body is a JSON array whose first record summarizes this run.
        var record = JsonDocument.Parse(Assert.Single(await ReportsTo("/api/indirme", 1))).RootElement[0];
        Assert.Equal("ok", record.GetProperty("outcome").GetString());

        // A server disposed right after starting leaves a localhost port with nothing listening,
        // so the mirror cannot be reached.
        var gone = new TestServer();
        gone.Dispose();
        // The environment is process-wide, so the finally block restores the mirror for the tests
        // that follow.
        Environment.SetEnvironmentVariable("M2_LAUNCHER_MIRROR", gone.Mirror.ToString());
        try
        {
            var offline = new MainViewModel(new LauncherServices(), () => { });
            // The first pass already installed the game in Root, so the offline result is still
            // expected to be playable; the loop waits up to about 5 s for Busy to clear.
            offline.RetryCommand.Execute(null);
            for (int i = 0; i < 100 && offline.Busy; i++) await Task.Delay(50);
            Assert.Equal(offline.L["ErrOfflinePlayable"], offline.StatusText);
            Assert.True(offline.CanPlay);
        }
        finally { Environment.SetEnvironmentVariable("M2_LAUNCHER_MIRROR", Portal.Mirror.ToString()); }
    }

    /// <summary>
    /// Unix only, because the client is a copy of /bin/sleep. Serial 1 is installed, the client is
    /// started for 30 s, and then serial 2 is published, so the second start finds an update while
    /// the game runs.
    /// </summary>
    [AvaloniaFact, System.Runtime.Versioning.UnsupportedOSPlatform("windows")]
    public async Task WithTheClientRunning_ANewerSerialKeepsTheUpdateWaitingText()
    {
        // The client here is a copy of sleep under the manifest's game name, run from the game folder.
        Portal.Files.Clear();
        Portal.Files["norvitecmt2"] = File.ReadAllBytes("/bin/sleep");
        Portal.GameExe = "norvitecmt2";
        await new MainViewModel(new LauncherServices(), () => { }).StartAsync();
        string client = Path.Combine(Root, "norvitecmt2");
        // Adds the user execute bit so Process.Start can run the file.
        File.SetUnixFileMode(client, File.GetUnixFileMode(client) | UnixFileMode.UserExecute);
        using var running = System.Diagnostics.Process.Start(client, "30");
        try
        {
            Portal.Serial = 2;
            var vm = new MainViewModel(new LauncherServices(), () => { });
            await vm.StartAsync();
            // RunJobs flushes work posted to the UI dispatcher before StatusText is read.
            await Task.Delay(400);
            Dispatcher.UIThread.RunJobs();

            Assert.Equal(vm.L["GameRunningUpdate"], vm.StatusText);
            Assert.True(vm.ShowRetry);
            Assert.True(vm.CanPlay);
        }
        finally { running.Kill(); }
    }

    /// <summary>
    /// The first save succeeds and closes with true. The second finds a folder where the config
    /// file should be, so its write fails: the callback is never called and Error shows SaveFailed.
    /// </summary>
    [AvaloniaFact]
    public void SettingsSave_WritesTheGameConfigAndTheState_AndAFailingSaveStaysOpenWithTheError()
    {
        var services = new LauncherServices();
        File.WriteAllLines(Path.Combine(Root, GameSettings.ConfigName), ["# mine", "WIDTH 800", "HEIGHT 600"]);
        bool? closed = null;
        var settings = new SettingsViewModel(services, services.LoadState(), new Strings("tr"), saved => closed = saved);
        Assert.Equal((800, 600), settings.Resolution.Value);
        // The later Load expects ShadowLevel 5 from the sixth entry, and the hand-written comment
        // must stay the first line of the file.
        settings.Shadow = settings.ShadowLevels[5];
        settings.LauncherLanguage = settings.LauncherLanguages.Single(l => l.Value == "en");

        settings.SaveCommand.Execute(null);

        Assert.True(closed);
        Assert.Equal(5, GameSettings.Load(Root).ShadowLevel);
        Assert.Equal("# mine", File.ReadLines(Path.Combine(Root, GameSettings.ConfigName)).First());
        Assert.Equal("en", services.LoadState().UiLanguage);

        File.Delete(Path.Combine(Root, GameSettings.ConfigName));
        Directory.CreateDirectory(Path.Combine(Root, GameSettings.ConfigName));
        closed = null;
        var failing = new SettingsViewModel(services, services.LoadState(), new Strings("en"), saved => closed = saved);
        failing.SaveCommand.Execute(null);
        Assert.Null(closed);
        Assert.Equal(failing.L["SaveFailed"], failing.Error);
    }

    /// <summary>
    /// Expected trace: the 500 round sends syserr and perf, neither settled. The first 404 round
    /// resends both and settles them, since 404 settles as 204 does, and run.json is deleted. The
    /// second 404 round sends the crash report. That gives the hata kinds syserr, syserr, crash and
    /// two perf bodies.
    /// </summary>
    [Fact]
    public async Task CrashAndPerfReports_ArriveAsJson_AndOnlyASettledReportIsDone()
    {
        File.WriteAllText(Path.Combine(Root, "syserr.txt"), "0101 12:00:00 :: boom");
        Directory.CreateDirectory(Path.Combine(Root, "logs"));
        File.WriteAllText(Path.Combine(Root, "logs", "crash.dmp"), "not a dump");
        Directory.CreateDirectory(Path.Combine(Root, "perf"));
        File.WriteAllText(Path.Combine(Root, "perf", "run.json"), "{\"exe\":\"norvitecmt2.exe\",\"fps\":60}");
        var services = new LauncherServices();

        Portal.ReportStatus = 500;
        await services.SendErrorReportsAsync(CancellationToken.None);
        await services.SendPerfReportsAsync(CancellationToken.None);
        Portal.ReportStatus = 404;
        for (int i = 0; i < 2; i++)
        {
            await services.SendErrorReportsAsync(CancellationToken.None);
            await services.SendPerfReportsAsync(CancellationToken.None);
        }

        var errors = (await ReportsTo("/api/hata", 3)).Select(b => JsonDocument.Parse(b).RootElement).ToList();
        Assert.Equal(["syserr", "syserr", "crash"], errors.Select(e => e.GetProperty("kind").GetString()));
        var perf = (await ReportsTo("/api/performans", 2)).Select(b => JsonDocument.Parse(b).RootElement).ToList();
        Assert.Equal(2, perf.Count);
        Assert.Equal(60, perf[1].GetProperty("perf").GetProperty("fps").GetInt32());
        Assert.False(File.Exists(Path.Combine(Root, "perf", "run.json")));
    }
}
