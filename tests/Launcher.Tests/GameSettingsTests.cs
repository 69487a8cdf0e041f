/*
 * Checks GameSettings against a fresh temp folder per test instance, deleted in Dispose. One test
 * loads a hand-edited config, changes every value, saves it and reloads it, expecting unknown
 * lines and comments to survive. The other checks that NormalizeLocale rewrites only the code page
 * field, and only once.
 */
using System.Globalization;
using Launcher.Core;
using Xunit;

namespace Launcher.Tests;

public sealed class GameSettingsTests : IDisposable
{
    readonly string root = Directory.CreateTempSubdirectory("launcher-").FullName;

    public void Dispose() => Directory.Delete(root, true);

    string Config => Path.Combine(root, GameSettings.ConfigName);
    string Locale => Path.Combine(root, GameSettings.LocaleName);

    [Fact]
    public void Save_WritesTheValues_AndKeepsEveryOtherLine()
    {
        // SHADOW_LEVEL 9 is expected to load as 5, and the GAMMA line, which no property covers,
        // must survive the save.
        File.WriteAllLines(Config, ["# tuned by hand", "WIDTH 800", "GAMMA 3", "SHADOW_LEVEL 9"]);
        var settings = GameSettings.Load(root);
        Assert.Equal((800, 5), (settings.Width, settings.ShadowLevel));

        settings.Width = 1920;
        settings.Height = 1080;
        settings.Windowed = false;
        settings.ShadowLevel = 2;
        settings.MusicVolume = 0.25;
        settings.SoundVolume = 4;
        settings.GameLanguage = "en";
        settings.Save(root);

        var back = GameSettings.Load(root);
        Assert.Equal((1920, 1080, false, 2, 0.25, 4, "en"),
            (back.Width, back.Height, back.Windowed, back.ShadowLevel, back.MusicVolume, back.SoundVolume, back.GameLanguage));
        var lines = File.ReadAllLines(Config);
        Assert.Equal("# tuned by hand", lines[0]);
        Assert.Contains("GAMMA 3", lines);
    }

    [Fact]
    public void NormalizeLocale_SetsTheCodePageOnce_AndKeepsTheLanguage()
    {
        // With no locale file it returns false. For "10002 1 tr", the first call puts the current
        // culture's ANSI code page in the middle field and returns true, the second returns false,
        // and the first and last fields stay as written.
        Assert.False(GameSettings.NormalizeLocale(root));
        File.WriteAllText(Locale, "10002 1 tr");

        Assert.True(GameSettings.NormalizeLocale(root));
        Assert.False(GameSettings.NormalizeLocale(root));
        string codePage = CultureInfo.CurrentCulture.TextInfo.ANSICodePage.ToString(CultureInfo.InvariantCulture);
        Assert.Equal($"10002 {codePage} tr", File.ReadAllText(Locale));
    }
}
