/*
 * Cache of file hashes in .launcher/index.json, keyed by the manifest path. An entry is trusted
 * only while the file keeps the size and modification time recorded with its hash.
 */
using System.Text.Json;

namespace Launcher.Core;

public sealed class LocalIndex
{
    public sealed class Data
    {
        public Dictionary<string, Entry> Files { get; set; } = new();
    }

    public sealed class Entry
    {
        public long Size { get; set; }
        public long MtimeTicks { get; set; }
        public string Sha256 { get; set; } = "";
    }

    readonly Data data;

    LocalIndex(Data data) => this.data = data;

    static string PathIn(string root) => Path.Combine(root, ".launcher", "index.json");

    public static LocalIndex Load(string root)
    {
        Data? d = null;
        try { d = JsonSerializer.Deserialize(File.ReadAllBytes(PathIn(root)), CoreJson.Default.Data); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException) { }
        d ??= new();
        d.Files ??= new();
        return new(d);
    }

    public void Save(string root)
        => AtomicFile.WriteAllBytes(PathIn(root), JsonSerializer.SerializeToUtf8Bytes(data, CoreJson.Default.Data));

    /// <summary>Remembers the hash of a file as it is on disk now.</summary>
    public void Record(string root, string path, string sha256)
    {
        var info = new FileInfo(SafePath.Resolve(root, path));
        data.Files[path] = new Entry { Size = info.Length, MtimeTicks = info.LastWriteTimeUtc.Ticks, Sha256 = sha256 };
    }

    public void Forget(string path) => data.Files.Remove(path);

    /// <summary>The file's SHA-256: the cached one when <paramref name="trustCache"/> and the file
    /// looks unchanged, otherwise read from disk and recorded.</summary>
    public async Task<string> HashAsync(string root, string path, bool trustCache, IProgress<long>? progress, CancellationToken ct)
    {
        var full = SafePath.Resolve(root, path);
        var info = new FileInfo(full);
        if (trustCache && data.Files.TryGetValue(path, out var e)
            && e.Size == info.Length && e.MtimeTicks == info.LastWriteTimeUtc.Ticks)
        {
            progress?.Report(info.Length);
            return e.Sha256;
        }
        var sha = await Hashing.Sha256FileAsync(full, progress, ct).ConfigureAwait(false);
        Record(root, path, sha);
        return sha;
    }
}
