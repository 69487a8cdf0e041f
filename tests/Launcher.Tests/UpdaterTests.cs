/*
 * Tests Updater, UpdateClient and SelfUpdater against the class's own TestServer, which serves
 * three files, and a temp install folder. Client trusts only the server's first public key and
 * reaches the server's mirror unless other mirrors are passed. RunAsync wraps one update pass. The
 * tests read the folder, LauncherState and the server's object counter afterwards to check what
 * was downloaded, removed, kept or rejected.
 */
using System.Text;
using Launcher.App;
using Launcher.Core;
using Xunit;

namespace Launcher.Tests;

public sealed class UpdaterTests : IDisposable
{
    readonly TestServer mirror = new();
    readonly string root = Directory.CreateTempSubdirectory("launcher-").FullName;

    public UpdaterTests()
    {
        mirror.Files["norvitecmt2.exe"] = Encoding.UTF8.GetBytes("game");
        mirror.Files["pack/a.bin"] = Encoding.UTF8.GetBytes("pack data");
        mirror.Files["config.txt"] = Encoding.UTF8.GetBytes("defaults");
    }

    public void Dispose()
    {
        mirror.Dispose();
        Directory.Delete(root, true);
    }

    /// <summary>
    /// Mirrors default to this server's stable URL.
    /// </summary>
    UpdateClient Client(IReadOnlyList<Uri>? mirrors = null) =>
        new(new HttpClient(), mirrors ?? [mirror.Mirror], [mirror.PublicKey], Branding.Product);

    /// <summary>
    /// The arguments are repair, the launcher path, null and no cancellation.
    /// </summary>
    Task<UpdateResult> RunAsync(bool repair = false, string? launcherExe = null) =>
        new Updater(Client(), root).RunAsync(repair, launcherExe, null, CancellationToken.None);

    string Read(string path) => File.ReadAllText(Path.Combine(root, path));

    [Fact]
    public async Task Run_FillsTheFolder_ThenASecondRunDownloadsNothing()
    {
        // old.txt is listed for removal, and config.txt is marked Once with a local copy "mine"
        // that must be kept. That gives 2 downloads (the game and pack/a.bin) and 1 removal, and
        // the state records serial 7 and version "1.0.7". The unchanged ObjectRequests count
        // proves the second run fetched nothing.
        File.WriteAllText(Path.Combine(root, "old.txt"), "stale");
        File.WriteAllText(Path.Combine(root, "config.txt"), "mine");
        mirror.Once.Add("config.txt");
        mirror.Remove.Add("old.txt");
        mirror.Serial = 7;

        var first = await RunAsync();

        Assert.Equal((2, 1), (first.Downloaded, first.Removed));
        Assert.Equal("game", Read("norvitecmt2.exe"));
        Assert.Equal("pack data", Read("pack/a.bin"));
        Assert.Equal("mine", Read("config.txt"));
        Assert.False(File.Exists(Path.Combine(root, "old.txt")));
        var state = LauncherState.Load(root);
        Assert.Equal((7L, "1.0.7", "norvitecmt2.exe"), (state.LastSerial, state.Version, state.GameExe));
        Assert.True(state.InstalledComplete);

        int requests = mirror.ObjectRequests;
        var second = await RunAsync();
        Assert.Equal((0, 0), (second.Downloaded, second.Removed));
        Assert.Equal(requests, mirror.ObjectRequests);
    }

    /// <summary>
    /// "pack DATA" has the same 9 bytes as "pack data", and the write time is put back. A normal
    /// run downloads 0, while a repair rehashes, finds the mismatch and refetches 1.
    /// </summary>
    [Fact]
    public async Task Repair_RehashesAndRefetchesAFileChangedOnDisk()
    {
        await RunAsync();
        var path = Path.Combine(root, "pack/a.bin");
        var stamp = File.GetLastWriteTimeUtc(path);
        File.WriteAllText(path, "pack DATA");
        File.SetLastWriteTimeUtc(path, stamp);

        Assert.Equal(0, (await RunAsync()).Downloaded);
        Assert.Equal(1, (await RunAsync(repair: true)).Downloaded);
        Assert.Equal("pack data", Read("pack/a.bin"));
    }

    [Fact]
    public async Task Failures_AreClassified()
    {
        // PublicKey was fixed at construction, so a new key makes the signature fail: BadManifest.
        // A disposed server gives Offline.
        mirror.Key = TestServer.NewKey();
        var foreign = await Assert.ThrowsAsync<UpdateException>(() => RunAsync());
        Assert.Equal(UpdateError.BadManifest, foreign.Error);

        var gone = new TestServer();
        gone.Dispose();
        var offline = await Assert.ThrowsAsync<UpdateException>(() =>
            new Updater(Client([gone.Mirror]), root).RunAsync(false, null, null, CancellationToken.None));
        Assert.Equal(UpdateError.Offline, offline.Error);
    }

    [Fact]
    public async Task AnObjectThatDoesNotMatchItsHash_FailsAsDownload_AndIsNotKept()
    {
        // Every object fails its hash, so the run fails as Download, no game file is left, and the
        // state is not marked complete.
        mirror.Corrupt = true;
        var e = await Assert.ThrowsAsync<UpdateException>(() => RunAsync());
        Assert.Equal(UpdateError.Download, e.Error);
        Assert.False(File.Exists(Path.Combine(root, "norvitecmt2.exe")));
        Assert.False(LauncherState.Load(root).InstalledComplete);
    }

    [Fact]
    public async Task AChangedLauncher_IsReported_ThenSwappedIn_AndTheOldCopyCleanedUp()
    {
        // The mirror's launcher entry differs from the local file, so the run reports a
        // LauncherUpdate and downloads no game files. ApplyAsync writes the new content and keeps
        // the previous copy as exe+".old", which CleanupOld deletes. Once the local launcher
        // matches, the next run reports no update.
        var exe = Path.Combine(root, "Launcher");
        File.WriteAllText(exe, "old launcher");
        mirror.Launcher = Encoding.UTF8.GetBytes("new launcher");

        var result = await RunAsync(launcherExe: exe);
        Assert.NotNull(result.LauncherUpdate);
        Assert.Equal(0, result.Downloaded);

        await SelfUpdater.ApplyAsync(Client(), result.LauncherUpdate, exe, root, null, null, CancellationToken.None);
        Assert.Equal("new launcher", File.ReadAllText(exe));
        Assert.True(File.Exists(exe + ".old"));
        SelfUpdater.CleanupOld(exe);
        Assert.False(File.Exists(exe + ".old"));

        Assert.Null((await RunAsync(launcherExe: exe)).LauncherUpdate);
    }
}
