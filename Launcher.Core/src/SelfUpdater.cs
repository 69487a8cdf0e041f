/*
 * Puts the manifest's launcher in place of the running exe. A running exe cannot be overwritten
 * on Windows, but it can be renamed: the old one is moved aside to <exe>.old, the verified new one
 * takes its name, and CleanupOld removes the old copy at the next start.
 */
namespace Launcher.Core;

public static class SelfUpdater
{
    static string OldPath(string exePath) => exePath + ".old";

    /// <exception cref="UpdateException"/>
    public static async Task ApplyAsync(UpdateClient client, ManifestFile launcher, string exePath, string root,
        Uri? preferred, IProgress<long>? bytes, CancellationToken ct, UpdateRecorder? rec = null)
    {
        var fresh = exePath + ".new";
        await client.DownloadAsync(launcher, fresh, Path.Combine(root, ".launcher", "tmp"), preferred, bytes, ct, rec).ConfigureAwait(false);
        try
        {
            // The new copy keeps the old one's permissions, so it can be started the same way.
            if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(fresh, File.GetUnixFileMode(exePath));
            File.Move(exePath, OldPath(exePath), true);
            try { File.Move(fresh, exePath); }
            catch
            {
                File.Move(OldPath(exePath), exePath, true);
                throw;
            }
        }
        catch (UnauthorizedAccessException e)
        {
            UpdateClient.TryDelete(fresh);
            throw new UpdateException(UpdateError.AccessDenied, "cannot replace the launcher", e);
        }
        catch (IOException e)
        {
            UpdateClient.TryDelete(fresh);
            throw new UpdateException(UpdateError.FileInUse, "cannot replace the launcher: " + e.Message, e);
        }
    }

    /// <summary>Removes what an earlier swap moved aside.</summary>
    public static void CleanupOld(string exePath) => UpdateClient.TryDelete(OldPath(exePath));
}
