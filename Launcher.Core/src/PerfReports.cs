/*
 * The game's performance files (perf/*.json under the game folder) turned into report bodies in
 * the shape of ErrorReports.ToJson, with the file's own fields under "perf". A sent file is
 * removed; PerfReportState keeps the install id in .launcher/perf.json.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Launcher.Core;

/// <summary>One performance file as the game writes it: the exe that wrote it, and its figures.</summary>
public sealed class PerfFile
{
    public string Exe { get; set; } = "";

    [JsonExtensionData]
    public Dictionary<string, JsonElement>? Data { get; set; }
}

public sealed class PerfReportState
{
    public string InstallId { get; set; } = "";

    /// <summary>The stored id; a missing one is made and stored at once.</summary>
    public static PerfReportState Load(string root)
    {
        var path = Path.Combine(root, ".launcher", "perf.json");
        PerfReportState? s = null;
        try { s = JsonSerializer.Deserialize(File.ReadAllBytes(path), CoreJson.Default.PerfReportState); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException) { }
        s ??= new();
        if (!Guid.TryParse(s.InstallId, out _))
        {
            s.InstallId = Guid.NewGuid().ToString();
            try { AtomicFile.WriteAllBytes(path, JsonSerializer.SerializeToUtf8Bytes(s, CoreJson.Default.PerfReportState)); }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
        }
        return s;
    }
}

public static class PerfReports
{
    /// <summary>Larger files are not the game's and are left alone.</summary>
    const long MaxBytes = 256 * 1024;

    public sealed record Item(PerfFile File, string Path);

    public static List<Item> Collect(string root)
    {
        var items = new List<Item>();
        var dir = Path.Combine(root, "perf");
        if (!Directory.Exists(dir)) return items;
        List<FileInfo> files;
        try { files = new DirectoryInfo(dir).EnumerateFiles("*.json").OrderBy(f => f.LastWriteTimeUtc).ToList(); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { return items; }
        foreach (var f in files)
        {
            if (f.Length > MaxBytes) continue;
            try
            {
                if (JsonSerializer.Deserialize(File.ReadAllBytes(f.FullName), CoreJson.Default.PerfFile) is { } file)
                    items.Add(new Item(file, f.FullName));
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException) { }
        }
        return items;
    }

    /// <summary>The exe kind of a file written by the configured game exe is the default client's.</summary>
    public static string ExeKind(string fileExe, string gameExe)
    {
        var exe = fileExe.Replace('\\', '/');
        if (string.Equals(Path.GetFileName(exe), Path.GetFileName(gameExe.Replace('\\', '/')), StringComparison.OrdinalIgnoreCase))
            exe = "";
        return ErrorReports.ExeKind(exe);
    }

    public static byte[] ToJson(PerfFile file, string installId, string exeKind, string? clientVersion, long launcherSerial, string os, bool wine)
    {
        using var mem = new MemoryStream();
        using var w = new Utf8JsonWriter(mem, new JsonWriterOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        w.WriteStartObject();
        w.WriteNumber("v", 1);
        w.WriteString("kind", "perf");
        w.WriteString("installId", installId);
        w.WriteString("exeKind", exeKind);
        w.WriteString("clientVersion", string.IsNullOrEmpty(clientVersion) ? "unknown" : clientVersion);
        w.WriteNumber("launcherSerial", Math.Clamp(launcherSerial, 0L, 1_000_000L));
        w.WriteString("os", ErrorReports.Cut(os, 96));
        w.WriteBoolean("wine", wine);
        w.WriteStartObject("perf");
        foreach (var (key, value) in file.Data ?? [])
        {
            w.WritePropertyName(key);
            value.WriteTo(w);
        }
        w.WriteEndObject();
        w.WriteEndObject();
        w.Flush();
        return mem.ToArray();
    }

    public static void Remove(string path)
    {
        try { File.Delete(path); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
    }
}
