/*
 * Backs the settings screen: the constructor loads the game settings once, builds each picker's
 * choice list and preselects the entry that matches the stored game settings or launcher state.
 * The view binds to the list and selection properties. Save copies the selections back into the
 * same game settings object, writes it, then reloads the launcher state to update language and
 * client before closing. Uninstall takes two steps, a confirmation flag and then a running-game
 * check before removal. Save and Uninstall both report failures through Error.
 */
using System.Diagnostics;
using Launcher.Core;

namespace Launcher.App.ViewModels;

/// Settings: pickers for resolution / mode / shadow quality and volume sliders. The
/// resolution list is filtered to what the current display fits.
public sealed class SettingsViewModel : ObservableObject
{
    // Common resolutions offered in the picker.
    private static readonly (int W, int H)[] CommonResolutions =
    {
        (800, 600), (1024, 768), (1280, 720), (1280, 800), (1280, 1024), (1366, 768),
        (1440, 900), (1600, 900), (1680, 1050), (1920, 1080), (1920, 1200),
        (2560, 1080), (2560, 1440), (3440, 1440), (3840, 2160),
    };

    private readonly ILauncherServices services;
    private readonly GameSettings game;
    /// <summary>
    /// Called with true after a successful save and with false on cancel.
    /// </summary>
    private readonly Action<bool> close;
    /// <summary>
    /// Optional; invoked only after services.Uninstall returns without throwing.
    /// </summary>
    private readonly Action? uninstalled;
    private bool confirmUninstall;
    private double musicPercent;
    private double effectsPercent;
    private string error = "";

    public SettingsViewModel(ILauncherServices services, LauncherState state, Strings l, Action<bool> close,
        (int W, int H)? screen = null, Action? uninstalled = null) // screen: physical screen size gate (null = no gate)
    {
        this.services = services;
        this.close = close;
        this.uninstalled = uninstalled;
        L = l;
        game = services.LoadGameSettings();

        // With no screen size, the cap is int.MaxValue on both axes, so every common resolution
        // passes.
        var cap = screen ?? (int.MaxValue, int.MaxValue);
        // A resolution is kept if it fits the cap or equals the current one, and the current one
        // is appended so it is offered even when it is not a common size. For example, a 1920×1080
        // screen with a stored 3840×2160 keeps everything up to 1920×1080 plus 3840×2160, while
        // 2560×1080 is dropped.
        var resolutions = CommonResolutions
            .Where(r => (r.W <= cap.W && r.H <= cap.H) || (r.W == game.Width && r.H == game.Height))
            .Append((W: game.Width, H: game.Height)) // a current 4K value must not turn to dust on a 1080p screen
            .Distinct().OrderBy(r => r.W).ThenBy(r => r.H)
            .Select(r => new Choice<(int W, int H)>((r.W, r.H), $"{r.W} × {r.H}"));
        Resolutions = [.. resolutions];
        // The append above guarantees a match here.
        Resolution = Resolutions.First(r => r.Value.W == game.Width && r.Value.H == game.Height);

        DisplayModes = new[] { new Choice<bool>(true, l["Windowed"]), new Choice<bool>(false, l["Fullscreen"]) };
        DisplayMode = DisplayModes.First(m => m.Value == game.Windowed);

        var shadows = Enumerable.Range(0, 6).Select(i => new Choice<int>(i, l["Shadow" + i]));
        ShadowLevels = [.. shadows];
        // The stored shadow level is used as an index, so it must be in 0–5.
        Shadow = ShadowLevels[game.ShadowLevel];

        // Music volume is stored as a 0–1 fraction, so 0.456 shows as 46.
        MusicPercent = Math.Round(game.MusicVolume * 100);
        // Effects volume is stored as a step from 0 to 5, so step 3 shows as 60.
        EffectsPercent = game.SoundVolume * 20;

        GameLanguages = new[] { new Choice<string>("tr", "Türkçe"), new Choice<string>("en", "English") };
        // Unknown stored languages fall back to the first entry.
        GameLanguage = GameLanguages.FirstOrDefault(g => g.Value == game.GameLanguage) ?? GameLanguages[0];

        // Only clients present in the game directory are offered; under Wine, clients that
        // need D3D11 are hidden.
        Clients = Branding.Clients.Where(c => c.File == "" ||
                services.GameFileExists(c.File) && (!services.UnderWine || !Branding.NeedsD3D11(c.File)))
            .Select(c => new Choice<string>(c.File, l[c.Key])).ToList();
        // The picker is shown only when more than one client survives the filter.
        HasClientChoice = Clients.Count > 1;
        // An explicit stored client path wins; otherwise the older 64-bit flag maps to the 64-bit
        // executable, else the empty entry is chosen.
        var chosenClient = !string.IsNullOrEmpty(state.ClientExe) ? state.ClientExe
                         : state.Client64 ? Branding.Client64Exe : "";
        Client = Clients.FirstOrDefault(c => c.Value == chosenClient) ?? Clients[0];

        LauncherLanguages = new[] { new Choice<string>("auto", l["Automatic"]),
            new Choice<string>("tr", "Türkçe"), new Choice<string>("en", "English") };
        LauncherLanguage = LauncherLanguages.FirstOrDefault(x => x.Value == state.UiLanguage) ?? LauncherLanguages[0];

        SaveCommand = new RelayCommand(Save);
        CancelCommand = new RelayCommand(() => close(false));
        PrivacyCommand = new RelayCommand(() => services.OpenUrl("https://game.example/yasal/kvkk"));
        // Removal starts only through UninstallConfirmCommand; this command just raises the
        // confirmation flag.
        UninstallCommand = new RelayCommand(() => ConfirmUninstall = true);
        UninstallCancelCommand = new RelayCommand(() => ConfirmUninstall = false);
        UninstallConfirmCommand = new RelayCommand(Uninstall);
    }

    public bool CanUninstall => services.CanUninstall;
    public bool ConfirmUninstall { get => confirmUninstall; private set => Set(ref confirmUninstall, value); }
    public RelayCommand UninstallCommand { get; }
    public RelayCommand UninstallCancelCommand { get; }
    public RelayCommand UninstallConfirmCommand { get; }

    private void Uninstall()
    {
        var gameExe = services.LoadState().GameExe;
        // The state's game executable is checked only when it is set, alongside a fixed macOS
        // client path.
        if ((gameExe.Length > 0 && services.IsGameRunning(gameExe)) ||
            services.IsGameRunning("mac/ZalmeVex.app/Contents/MacOS/em2client"))
        {
            Error = L["UninstallGameRunning"];
            ConfirmUninstall = false;
            return;
        }
        try { services.Uninstall(); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            Trace.WriteLine("uninstall failed: " + e);
            Error = L["UninstallFailed"];
            ConfirmUninstall = false;
            return;
        }
        uninstalled?.Invoke();
    }

    public Strings L { get; }
    public IReadOnlyList<Choice<(int W, int H)>> Resolutions { get; }
    public Choice<(int W, int H)> Resolution { get; set; }
    public IReadOnlyList<Choice<bool>> DisplayModes { get; }
    public Choice<bool> DisplayMode { get; set; }
    public IReadOnlyList<Choice<int>> ShadowLevels { get; }
    public Choice<int> Shadow { get; set; }
    public double MusicPercent { get => musicPercent; set => Set(ref musicPercent, value); }
    public double EffectsPercent { get => effectsPercent; set => Set(ref effectsPercent, value); }
    public IReadOnlyList<Choice<string>> GameLanguages { get; }
    public Choice<string> GameLanguage { get; set; }
    public IReadOnlyList<Choice<string>> Clients { get; }
    public Choice<string> Client { get; set; }
    public bool HasClientChoice { get; }
    public IReadOnlyList<Choice<string>> LauncherLanguages { get; }
    public Choice<string> LauncherLanguage { get; set; }

    public string Error { get => error; private set => Set(ref error, value); }

    public RelayCommand SaveCommand { get; }
    public RelayCommand CancelCommand { get; }
    public RelayCommand PrivacyCommand { get; }

    private void Save()
    {
        game.Width = Resolution.Value.W;
        game.Height = Resolution.Value.H;
        game.Windowed = DisplayMode.Value;
        game.ShadowLevel = Shadow.Value;
        game.MusicVolume = Math.Clamp(MusicPercent / 100, 0, 1);
        // The slider is snapped back to a 0–5 step: 47 gives 2.35, which rounds to 2. Math.Round
        // rounds midpoints to even, so 50 gives 2.
        game.SoundVolume = (int)Math.Clamp(Math.Round(EffectsPercent / 20), 0, 5);
        game.GameLanguage = GameLanguage.Value;
        try
        {
            // Game settings are written before the launcher state, so a failing SaveState leaves
            // new game settings already on disk.
            services.SaveGameSettings(game);
            // The state is reloaded fresh so only the language and client fields change.
            var st = services.LoadState();
            st.UiLanguage = LauncherLanguage.Value;
            // Without a visible choice, the stored client is left untouched.
            if (HasClientChoice)
            {
                st.ClientExe = Client.Value;
                // Keeps the older 64-bit flag in step with the chosen path.
                st.Client64 = Client.Value == Branding.Client64Exe;
            }
            services.SaveState(st);
            close(true);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            Trace.WriteLine("settings save failed: " + e);
            Error = L["SaveFailed"]; // stay open with the user's entries intact
        }
    }
}
