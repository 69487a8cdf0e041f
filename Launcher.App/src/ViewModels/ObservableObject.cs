/*
 * Base for the view models that raises PropertyChanged for a property when Set stores a new value,
 * or whenever a derived property is named to Raise.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Launcher.App.ViewModels;

/// <summary>Minimal <see cref="INotifyPropertyChanged"/> host with a Set helper that ignores equal values.</summary>
public abstract class ObservableObject : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected bool Set<T>(ref T field, T value, [CallerMemberName] string? name = null)
    {
        // An unchanged value returns false and raises nothing; callers such as the Busy setter use
        // that result to skip follow-up work.
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        Raise(name);
        return true;
    }

    protected void Raise([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
