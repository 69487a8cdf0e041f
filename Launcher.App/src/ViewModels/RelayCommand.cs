/*
 * Turns a run delegate and an optional guard into an ICommand whose enabled state changes only
 * when the owner calls Refresh.
 */
using System.Windows.Input;

namespace Launcher.App.ViewModels;

/// <summary>Minimal ICommand backed by delegates.</summary>
public sealed class RelayCommand : ICommand
{
    private readonly Action<object?> _run;
    private readonly Func<bool>? _canRun;

    public RelayCommand(Action<object?> run, Func<bool>? canRun = null)
    {
        _run = run;
        _canRun = canRun;
    }

    public RelayCommand(Action run, Func<bool>? canRun = null)
        : this(_ => run(), canRun) { }

    public event EventHandler? CanExecuteChanged;

    /// <summary>
    /// Without a guard the command is always enabled.
    /// </summary>
    public bool CanExecute(object? parameter) => _canRun?.Invoke() ?? true;
    public void Execute(object? parameter)
    {
        // Execute re-checks the guard, so a stale button that fires anyway runs nothing.
        if (CanExecute(parameter)) _run(parameter);
    }

    public void Refresh() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}
