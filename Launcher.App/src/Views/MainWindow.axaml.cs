/*
 * Code-behind of the main window: the window draws its own title bar, so dragging it moves the
 * window and its two buttons minimize and close it.
 */
using Avalonia.Controls;
using Avalonia.Input;

namespace Launcher.App.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        TitleBar.PointerPressed += (_, e) => BeginMoveDrag(e);
        MinimizeButton.Click += (_, _) => WindowState = WindowState.Minimized;
        CloseButton.Click += (_, _) => Close();
    }
}
