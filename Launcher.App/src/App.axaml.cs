/*
 * The Avalonia application: loads the theme and styles, then builds the services, opens the log
 * at the game folder, shows the main window and starts the launch sequence. Closing the window
 * cancels an update pass in flight and leaves through Program.Exit.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Launcher.App.ViewModels;
using Launcher.App.Views;

namespace Launcher.App;

public partial class App : Application
{
    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var services = new LauncherServices();
            Log.Open(services.Root);
            if (Program.StartNote != null) Log.Write(Program.StartNote);
            var vm = new MainViewModel(services, () => Program.Exit(() => desktop.Shutdown()))
            {
                StartedByGame = Program.StartedByGame,
            };
            var window = new MainWindow { DataContext = vm };
            if (window.Screens.Primary is { } screen) vm.ScreenSize = (screen.Bounds.Width, screen.Bounds.Height);
            window.Closed += (_, _) =>
            {
                vm.Cancel();
                Program.Exit(() => desktop.Shutdown());
            };
            desktop.MainWindow = window;
            window.Opened += async (_, _) => await vm.StartAsync();
        }
        base.OnFrameworkInitializationCompleted();
    }
}
