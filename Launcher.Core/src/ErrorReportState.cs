/*
 * Holds the install id and an ordered list of sent fingerprints, oldest first, capped at 64. Load
 * repairs what it reads, Has and Remember work on the list, and Save writes it back.
 */
using System.IO;
using System.Text.Json;

namespace Launcher.Core;

/// <summary>Per-install telemetry identity (pseudonymous, lets the server dedup repeats) plus fingerprints of artifacts already reported, so the same syserr.txt or crash dump is not sent twice; stored in .launcher/errors.json under the client root.</summary>
public sealed class ErrorReportState
{
    public string InstallId { get; set; } = "";
    public List<string> Sent { get; set; } = [];

    public bool Has(string key) => Sent.Contains(key);

    public void Remember(string key)
    {
        // Remove then Add moves a repeated key to the newest end. Past 64 keys the oldest are
        // dropped; an evicted artifact that still exists is reported again.
        Sent.Remove(key);
        Sent.Add(key);
        if (Sent.Count > ErrorReports.MaxRemembered) Sent.RemoveRange(0, Sent.Count - ErrorReports.MaxRemembered);
    }

    public static string PathIn(string root) => Path.Combine(root, ".launcher", "errors.json");

    public static ErrorReportState Load(string root)
    {
        ErrorReportState s;
        try { s = JsonSerializer.Deserialize(File.ReadAllBytes(PathIn(root)), CoreJson.Default.ErrorReportState) ?? new(); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException) { s = new(); }
        s.Sent ??= [];
        s.Sent = s.Sent.Where(k => k is { Length: > 0 and <= 200 }).TakeLast(ErrorReports.MaxRemembered).ToList();
        // The new id is not written here; it changes on every Load until Save runs.
        if (!Guid.TryParse(s.InstallId, out _)) s.InstallId = Guid.NewGuid().ToString();
        return s;
    }

    public void Save(string root)
        => AtomicFile.WriteAllBytes(PathIn(root), JsonSerializer.SerializeToUtf8Bytes(this, CoreJson.Default.ErrorReportState));
}
