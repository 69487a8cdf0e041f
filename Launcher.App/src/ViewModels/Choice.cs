/*
 * Pairs a value with its label; ToString returns the label for plain list display.
 */
namespace Launcher.App.ViewModels;

/// <summary>A value with the text a dropdown shows for it.</summary>
public sealed record Choice<T>(T Value, string Text)
{
    public override string ToString() => Text;
}
