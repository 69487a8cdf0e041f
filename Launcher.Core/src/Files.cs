/*
 * File helpers shared by the updater, the state files and the config files: hashing, keeping
 * manifest paths inside the game folder, atomic writes and the per-platform file rule.
 */
using System.Security.Cryptography;

namespace Launcher.Core;

public static class Hashing
{
    /// <summary>Lowercase hex SHA-256 of a file, reporting each chunk's byte count.</summary>
    public static async Task<string> Sha256FileAsync(string path, IProgress<long>? progress, CancellationToken ct)
    {
        await using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 65536, useAsync: true);
        using var sha = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        var buf = new byte[65536];
        int n;
        while ((n = await fs.ReadAsync(buf, ct).ConfigureAwait(false)) > 0)
        {
            sha.AppendData(buf, 0, n);
            progress?.Report(n);
        }
        return Convert.ToHexStringLower(sha.GetHashAndReset());
    }
}

public static class SafePath
{
    /// <summary>The full path of <paramref name="relative"/> under <paramref name="root"/>.</summary>
    /// <exception cref="ManifestException">The path is absolute or leaves the root.</exception>
    public static string Resolve(string root, string relative)
    {
        var full = Path.GetFullPath(Path.TrimEndingDirectorySeparator(root));
        if (relative.Length == 0 || Path.IsPathRooted(relative) || relative.Contains('\0'))
            throw new ManifestException("unsafe path: " + relative);
        var path = Path.GetFullPath(Path.Combine(full, relative));
        if (!path.StartsWith(full + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            throw new ManifestException("path leaves the game folder: " + relative);
        return path;
    }
}

public static class AtomicFile
{
    /// <summary>Writes a temp file beside the target, then moves it over the target.</summary>
    public static void WriteAllBytes(string path, byte[] bytes)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        var tmp = path + "." + Guid.NewGuid().ToString("N")[..8] + ".tmp";
        try
        {
            File.WriteAllBytes(tmp, bytes);
            File.Move(tmp, path, true);
        }
        catch
        {
            try { File.Delete(tmp); } catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
            throw;
        }
    }
}

public static class PlatformFiles
{
    /// <summary>The Mac client lives under mac/ and needs no Windows binaries; Windows needs nothing
    /// from mac/.</summary>
    public static bool Wants(string path, bool mac)
        => mac
            ? !path.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && !path.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)
            : !path.StartsWith("mac/", StringComparison.OrdinalIgnoreCase);
}
