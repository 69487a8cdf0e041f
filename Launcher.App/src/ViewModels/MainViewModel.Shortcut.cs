/*
 * Records in the saved state that the desktop shortcut was handled, so it is attempted only until
 * that flag is saved.
 */
using System.Diagnostics;
using Launcher.Core;

namespace Launcher.App.ViewModels;

public sealed partial class MainViewModel
{
    /// <summary>
    /// Writes the desktop shortcut once, at the first finished launch. Never crash the app over a missing shortcut,
    /// but leave the state file untouched when Windows refuses the link so the next start tries again.
    /// </summary>
    private void EnsureShortcut()
    {
        if (state.ShortcutDone) return;
        try
        {
            // A false result returns before the flag is set; a thrown error is logged and still
            // counts as done, so it is not retried.
            try { if (!services.CreateDesktopShortcut()) return; }
            catch (Exception ex)
            {
                Trace.WriteLine("desktop shortcut failed: " + ex.Message);
            }
            state.ShortcutDone = true;
            services.SaveState(state);
        }
        catch (Exception ex)
        {
            // Only a failing SaveState gets here; ShortcutDone is then set in memory for this run
            // but not on disk.
            Trace.WriteLine("desktop shortcut state not saved: " + ex.Message);
        }
    }
}
