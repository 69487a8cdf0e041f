/*
 * Starts the game and runs the Settings panel. Play chooses the client through PlayExe, records it
 * in the saved state, starts it and exits the launcher, turning start failures into a retry screen
 * that stays playable. OpenSettings hands the panel callbacks: CloseSettings reloads state and
 * language after a save, and Uninstalled blanks the screen until the next update. The state is
 * reloaded from services at each step rather than taken from the cached field.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Launcher.Core;

namespace Launcher.App.ViewModels;

public sealed partial class MainViewModel
{
    // The file PLAY starts: the player's pick among the platform's clients, else the default client.
    // Mac builds hold one client and no overrides.
    private string PlayExe()
    {
        if (services.IsMac) return gameExe;
        var s = services.LoadState();
        // A saved ClientExe wins; else Client64 picks the 64-bit client path; else "" selects the
        // default.
        var chosen = !string.IsNullOrEmpty(s.ClientExe) ? s.ClientExe
            : s.Client64 ? Branding.Client64Exe : "";
        // A client not on offer, missing from the install, or needing Direct3D 11 under Wine
        // falls back to the default client.
        if (chosen == "" || !Branding.Clients.Any(c => c.File == chosen) || !services.GameFileExists(chosen)
            || (services.UnderWine && Branding.NeedsD3D11(chosen)))
            return gameExe;
        return chosen;
    }

    // Best-effort session memory: a failed write must never block PLAY.
    private void RememberPlayed(string exe)
    {
        try
        {
            var s = services.LoadState();
            // The default client is stored as "" so that only a non-default pick is remembered.
            var last = exe == gameExe ? "" : exe;
            // No write when nothing changed.
            if (s.LastPlayedExe == last) return;
            s.LastPlayedExe = last;
            services.SaveState(s);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Trace.WriteLine("last played not saved: " + ex.Message);
        }
    }

    private void Play()
    {
        // Repeats the command guard so a direct call is checked too.
        if (!CanPlay || Busy) return;
        try
        {
            StatusText = L["Starting"];
            var exe = PlayExe();
            if (exe.Length == 0) { Fail(L["ErrNoPlatformGame"], playable: false); return; }
            RememberPlayed(exe);
            services.StartGame(exe);
            // The launcher exits only after StartGame returned without throwing.
            exit();
        }
        // User declined the UAC prompt (native 1223): leave the client alone and say so.
        catch (Win32Exception ex) when (ex.NativeErrorCode == ErrorCancelled)
        {
            Trace.WriteLine("start cancelled at the UAC prompt");
            // This filter sits before the broader Win32Exception catch, so a declined prompt gets
            // its own message.
            Fail(L["ErrStartDenied"], playable: true);
        }
        catch (Exception ex)
            when (ex is Win32Exception or IOException or InvalidOperationException or UnauthorizedAccessException or ManifestException)
        {
            Trace.WriteLine($"start failed ({(ex as Win32Exception)?.NativeErrorCode}): {ex}");
            // Start failures keep Play enabled so the player can try again.
            Fail(L["ErrStart"], playable: true);
        }
    }

    /// <summary>The screen size handed in by the host, passed on to the Settings panel.</summary>
    public (int W, int H)? ScreenSize { get; set; }

    private void OpenSettings()
    {
        // Each open builds a new panel from freshly loaded state, so edits left unsaved earlier
        // are dropped.
        Settings = new SettingsViewModel(services, services.LoadState(), L, CloseSettings, ScreenSize, Uninstalled);
        SettingsOpen = true;
    }

    /// <summary>Back to the holding screen after an uninstall from Settings; nothing is playable until the next update.</summary>
    private void Uninstalled()
    {
        SettingsOpen = false;
        StatusText = L["Uninstalled"];
        DetailText = "";
        HasError = false;
        ShowRetry = false;
        ProgressVisible = false;
        CanPlay = false;
        VersionText = "";
    }

    private void CloseSettings(bool saved)
    {
        SettingsOpen = false;
        if (saved)
        {
            // The panel saved through services, so the cached state is reloaded to see the new
            // values.
            state = services.LoadState();
            // The player's language sticks for this startup instead of waiting for restart.
            L = new Strings(Strings.Resolve(state.UiLanguage));
            // "Saved" replaces only an idle, playable screen, so error, retry and progress
            // messages stay.
            if (!Busy && !HasError && CanPlay && !ShowRetry)
            {
                StatusText = L["Saved"];
                DetailText = "";
            }
            // Only a version line already shown is retranslated; after an uninstall it stays
            // blank.
            if (VersionText.Length > 0 && state.Version.Length > 0)
                VersionText = L["Version"] + " " + state.Version;
        }
        // Dropping the panel means the next open starts from a new one.
        Settings = null;
    }

    /// <summary>
    /// Stops an in-flight update pass when the launcher is leaving.
    /// </summary>
    public void Cancel() => cts?.Cancel();

    private void RefreshCommands()
    {
        // Commands do not watch properties, so each guarded one is refreshed here; OpenLinkCommand
        // has no guard.
        PlayCommand.Refresh();
        RetryCommand.Refresh();
        RepairCommand.Refresh();
        OpenSettingsCommand.Refresh();
    }
}
