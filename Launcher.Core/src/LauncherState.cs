/*
 * What the launcher remembers between runs, in .launcher/state.json under the game folder. A
 * missing or broken file loads as a fresh state.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Launcher.Core;

public sealed class LauncherState
{
    /// <summary>Serial of the last release applied completely.</summary>
    public long LastSerial { get; set; }
    /// <summary>Serial of a release whose files were being applied; 0 when none.</summary>
    public long PendingSerial { get; set; }
    public string Version { get; set; } = "";
    public string GameExe { get; set; } = "";
    public string UiLanguage { get; set; } = "";
    public bool ShortcutDone { get; set; }
    public bool Client64 { get; set; }
    public string ClientExe { get; set; } = "";
    public string LastPlayedExe { get; set; } = "";

    /// <summary>A release was applied and no later one is half applied.</summary>
    [JsonIgnore]
    public bool InstalledComplete => LastSerial > 0 && PendingSerial == 0;

    public static string PathIn(string root) => Path.Combine(root, ".launcher", "state.json");

    public static LauncherState Load(string root)
    {
        LauncherState s;
        try { s = JsonSerializer.Deserialize(File.ReadAllBytes(PathIn(root)), CoreJson.Default.LauncherState) ?? new(); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException) { s = new(); }
        // A null in the file must not reach callers that read .Length.
        s.Version ??= ""; s.GameExe ??= ""; s.UiLanguage ??= ""; s.ClientExe ??= ""; s.LastPlayedExe ??= "";
        return s;
    }

    public void Save(string root)
        => AtomicFile.WriteAllBytes(PathIn(root), JsonSerializer.SerializeToUtf8Bytes(this, CoreJson.Default.LauncherState));
}
