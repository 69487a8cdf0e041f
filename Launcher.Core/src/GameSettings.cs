/*
 * The game's own settings: metin2.cfg (WIDTH, HEIGHT, WINDOWED, SHADOW_LEVEL, MUSIC_VOLUME,
 * VOICE_VOLUME) through ConfigFile, so untouched lines stay as they were, and the language word of
 * locale.cfg ("<service> <code page> <language>").
 */
using System.Globalization;
using System.Text;

namespace Launcher.Core;

public sealed class GameSettings
{
    public const string ConfigName = "metin2.cfg";
    public const string LocaleName = "locale.cfg";

    /// <summary>
    /// Starts as an empty parse, so Save also works on an instance that Load did not make; Load
    /// swaps in the parsed file.
    /// </summary>
    ConfigFile config = ConfigFile.Parse("");

    public int Width { get; set; } = 1024;
    public int Height { get; set; } = 768;
    public bool Windowed { get; set; } = true;
    /// <summary>0–5.</summary>
    public int ShadowLevel { get; set; } = 3;
    /// <summary>0–1.</summary>
    public double MusicVolume { get; set; } = 1;
    /// <summary>0–5.</summary>
    public int SoundVolume { get; set; } = 5;
    public string GameLanguage { get; set; } = "";

    public static GameSettings Load(string root)
    {
        var cfg = ConfigFile.Load(Path.Combine(root, ConfigName));
        var s = new GameSettings { config = cfg };
        // A value that does not parse as an invariant integer keeps the fallback; one that parses
        // is clamped, so WIDTH 20000 loads as 16384 and WINDOWED 7 loads as 1, windowed.
        int Int(string key, int fallback, int min, int max)
            => int.TryParse(cfg.Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? Math.Clamp(v, min, max) : fallback;
        s.Width = Int("WIDTH", s.Width, 1, 16384);
        s.Height = Int("HEIGHT", s.Height, 1, 16384);
        s.Windowed = Int("WINDOWED", s.Windowed ? 1 : 0, 0, 1) == 1;
        s.ShadowLevel = Int("SHADOW_LEVEL", s.ShadowLevel, 0, 5);
        // SoundVolume is stored under the VOICE_VOLUME key.
        s.SoundVolume = Int("VOICE_VOLUME", s.SoundVolume, 0, 5);
        if (double.TryParse(cfg.Get("MUSIC_VOLUME"), NumberStyles.Float, CultureInfo.InvariantCulture, out var music))
            s.MusicVolume = Math.Clamp(music, 0, 1);
        var locale = ReadLocale(root);
        // Only a three-word locale.cfg gives a language; any other shape leaves GameLanguage
        // empty.
        if (locale is { Length: 3 }) s.GameLanguage = locale[2];
        return s;
    }

    public void Save(string root)
    {
        var inv = CultureInfo.InvariantCulture;
        config.Set("WIDTH", Width.ToString(inv));
        config.Set("HEIGHT", Height.ToString(inv));
        config.Set("WINDOWED", Windowed ? "1" : "0");
        config.Set("SHADOW_LEVEL", Math.Clamp(ShadowLevel, 0, 5).ToString(inv));
        // "0.###" writes 1 as "1", 0.5 as "0.5" and 0.12345 as "0.123".
        config.Set("MUSIC_VOLUME", Math.Clamp(MusicVolume, 0, 1).ToString("0.###", inv));
        config.Set("VOICE_VOLUME", Math.Clamp(SoundVolume, 0, 5).ToString(inv));
        config.Save(Path.Combine(root, ConfigName));
        // An empty language leaves locale.cfg untouched.
        if (GameLanguage.Length == 0) return;
        // A missing or malformed locale.cfg is rebuilt with a fixed service word and this system's
        // code page.
        var locale = ReadLocale(root) is { Length: 3 } l ? l : ["10002", CurrentCodePage, ""];
        if (locale[2] == GameLanguage) return;
        locale[2] = GameLanguage;
        WriteLocale(root, locale);
    }

    /// <summary>Sets locale.cfg's code page to this system's ANSI code page. True when the file changed.</summary>
    public static bool NormalizeLocale(string root)
    {
        // False when the file is missing, not three words, or already on this code page.
        if (ReadLocale(root) is not { Length: 3 } locale || locale[1] == CurrentCodePage) return false;
        locale[1] = CurrentCodePage;
        WriteLocale(root, locale);
        return true;
    }

    /// <summary>
    /// For example, a culture whose ANSI code page is Windows-1252 gives "1252".
    /// </summary>
    static string CurrentCodePage => CultureInfo.CurrentCulture.TextInfo.ANSICodePage.ToString(CultureInfo.InvariantCulture);

    static string[]? ReadLocale(string root)
    {
        var path = Path.Combine(root, LocaleName);
        // Latin1 maps each byte to one char, so the words go back unchanged through WriteLocale;
        // splitting on null drops any run of whitespace.
        return File.Exists(path)
            ? File.ReadAllText(path, Encoding.Latin1).Split(null as char[], StringSplitOptions.RemoveEmptyEntries)
            : null;
    }

    /// <summary>
    /// The words are rejoined with single spaces, so the file's original spacing and line breaks
    /// are not kept.
    /// </summary>
    static void WriteLocale(string root, string[] locale)
        => AtomicFile.WriteAllBytes(Path.Combine(root, LocaleName), Encoding.Latin1.GetBytes(string.Join(' ', locale)));
}
