/*
 * Wraps one feed news item for display, turning missing title and link into empty text and
 * formatting the date and the pinned label with the Strings it was built with, so new Strings
 * require new instances.
 */
using Launcher.Core;
namespace Launcher.App.ViewModels;

/// <summary>Display model of one launcher feed item in the sidebar.</summary>
public sealed class NewsItemViewModel
{
    private readonly LauncherFeed.NewsItem _item;
    private readonly Strings _l;

    public NewsItemViewModel(LauncherFeed.NewsItem item, Strings l)
    {
        _item = item;
        _l = l;
    }

    /// <summary>
    /// A null title or link becomes "", so bindings never receive null.
    /// </summary>
    public string Title => _item.Title ?? "";
    public string Url => _item.Url ?? "";

    /// <summary>dd.MM of the date in the launcher's locale, empty without a valid date.</summary>
    public string DateText => _item.Date?.ToLocalTime().ToString("dd.MM", _l.Culture) ?? "";
    public bool Pinned => _item.Pinned;
    public string PinnedText => _l.Pinned;
}
