/*
 * The signed release manifest and its entries. Parse reads the JSON that the signature covered,
 * Validate rejects a manifest for another product or with paths and hashes that cannot be used,
 * and ObjectKey names a file's content-addressed object on a mirror.
 */
using System.Text.Json;

namespace Launcher.Core;

public sealed class Manifest
{
    /// <summary>The manifest format this launcher reads.</summary>
    public const int SupportedFormat = 1;

    public int Format { get; init; }
    public string Product { get; init; } = "";
    public long Serial { get; init; }
    public string Version { get; init; } = "";
    public DateTimeOffset Created { get; init; }
    public int Protocol { get; init; }
    public string GameExe { get; init; } = "";
    public string? MacGameExe { get; init; }
    public ManifestFile? Launcher { get; init; }
    public List<ManifestFile> Files { get; init; } = [];
    public List<string> Remove { get; init; } = [];
    public ManifestBuild? Build { get; init; }

    /// <exception cref="ManifestException"/>
    public static Manifest Parse(byte[] bytes)
    {
        try { return JsonSerializer.Deserialize(bytes, CoreJson.Default.Manifest) ?? throw new ManifestException("release file is empty"); }
        catch (JsonException e) { throw new ManifestException("release file is not valid JSON: " + e.Message); }
    }

    /// <summary>Rejects what the updater cannot apply safely; with <paramref name="requireGameExe"/> the
    /// manifest must also name the game to start.</summary>
    /// <exception cref="ManifestException"/>
    public void Validate(string product, bool requireGameExe)
    {
        if (Format != SupportedFormat) throw new ManifestException($"unsupported release format {Format}");
        if (Product != product) throw new ManifestException($"release is for '{Product}', not '{product}'");
        if (Serial <= 0) throw new ManifestException("release serial must be positive");
        if (requireGameExe && GameExe.Length == 0) throw new ManifestException("release names no game");
        if (Files is null || Remove is null) throw new ManifestException("release lists no files");
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var f in Launcher is null ? Files : Files.Append(Launcher))
        {
            if (f is null || f.Size < 0 || f.Sha256 is not { Length: 64 } || !f.Sha256.All(char.IsAsciiHexDigitLower))
                throw new ManifestException("release has a file with a bad size or hash");
            CheckPath(f.Path);
            if (f != Launcher && !seen.Add(f.Path)) throw new ManifestException("release lists " + f.Path + " twice");
        }
        foreach (var r in Remove) CheckPath(r);
    }

    static void CheckPath(string? path)
    {
        if (string.IsNullOrEmpty(path)) throw new ManifestException("release has a file without a path");
        SafePath.Resolve(Path.GetTempPath(), path);
    }

    /// <summary>Where a file's content lives on a mirror, relative to the mirror's base.</summary>
    public static string ObjectKey(string sha256) => $"objects/{sha256[..2]}/{sha256}";

    /// <summary>The client for this platform; "" when the release has none for it.</summary>
    public string GameExeFor(bool mac) => mac ? MacGameExe ?? "" : GameExe;
}

public sealed class ManifestFile
{
    public string Path { get; init; } = "";
    public long Size { get; init; }
    public string Sha256 { get; init; } = "";
    /// <summary>Written once when missing, never overwritten (player-owned files).</summary>
    public bool Once { get; init; }
}

public sealed class ManifestBuild
{
    public string Commit { get; init; } = "";
    public bool Dirty { get; init; }
}

public sealed record SignedManifest(Manifest Manifest, Uri Mirror);

public sealed class ManifestException(string message) : Exception(message);

public sealed class UpdateException(UpdateError error, string message, Exception? inner = null) : Exception(message, inner)
{
    public UpdateError Error { get; } = error;
}
