/*
 * Main screen state for the launcher, split across partial files: the constructor loads the saved
 * state and Strings, StartAsync fetches the feed, sends pending reports in the background and runs
 * the update pass, and the Set-backed properties feed the view. The commands read Busy and
 * CanPlay, so those setters refresh them. A UI timer shows the progress that the update worker
 * leaves in latest under progressLock. The feed is shared by the news list, the server text and
 * NewsEmptyText, and a new L rebuilds the first two.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Avalonia.Threading;
using Launcher.Core;

namespace Launcher.App.ViewModels;

/// <summary>
/// Drives the launch sequence: check for a release, sync it onto the engine disk,
/// show the play state, the news and the server status.
/// </summary>
public sealed partial class MainViewModel : ObservableObject
{
    /// <summary>Win32 error 1223: the user declined the UAC prompt.</summary>
    private const int ErrorCancelled = 1223;

    /// <summary>
    /// Client started when the saved state names none; off Mac an empty saved GameExe keeps it.
    /// </summary>
    private string gameExe = Branding.DefaultGameExe;
    public ObservableCollection<NewsItemViewModel> News { get; } = new();

    private readonly ILauncherServices services;
    private readonly Action exit;
    private readonly DispatcherTimer progressTimer;
    private readonly Stopwatch speedClock = new();
    private readonly object progressLock = new();
    /// <summary>
    /// Cancel cancels this source, if one is present.
    /// </summary>
    private CancellationTokenSource? cts;
    private LauncherState state;
    private LauncherFeed? feed;
    /// <summary>
    /// Last progress report from the download worker; read and written only under progressLock.
    /// </summary>
    private UpdateProgress latest;
    /// <summary>The Strings key shown while files download: the game's update or the launcher's own.</summary>
    private string downloadingKey = "Downloading";
    /// <summary>
    /// Byte count and smoothed bytes-per-second from the previous speed sample.
    /// </summary>
    private long speedBaseBytes;
    private double speed;
    private Strings l;
    private string statusText = "";
    private string detailText = "";
    private double progress;
    private bool progressVisible;
    private string versionText = "";
    private bool busy;
    private bool canPlay;
    private bool hasError;
    private bool showRetry;
    private bool? serverOnline;
    private bool newsLoaded;
    private bool settingsOpen;
    private SettingsViewModel? settings;

    public MainViewModel(ILauncherServices services, Action exit)
    {
        this.services = services;
        this.exit = exit;
        state = services.LoadState();
        l = new Strings(Strings.Resolve(state.UiLanguage));
        // On Mac the saved value is taken even when empty, and Play then reports that no game
        // exists for the platform.
        if (state.GameExe.Length > 0 || services.IsMac) gameExe = state.GameExe;
        PlayCommand = new RelayCommand(Play, () => CanPlay && !Busy);
        RetryCommand = new RelayCommand(() => RunUpdateAsync(repair: false), () => !Busy);
        RepairCommand = new RelayCommand(() => RunUpdateAsync(repair: true), () => !Busy);
        OpenSettingsCommand = new RelayCommand(OpenSettings, () => !Busy);
        // Only a non-empty string parameter opens; anything else is ignored.
        OpenLinkCommand = new RelayCommand(p => { if (p is string url && url.Length > 0) services.OpenUrl(url); });
        // Every 120 ms this copies latest into the bound properties on the UI thread, so the
        // worker never touches them directly.
        progressTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(120), DispatcherPriority.Background,
            (_, _) => ShowProgress());
        // This constructor starts the timer; it runs only from StartProgress to its Stop.
        progressTimer.Stop();
        VersionText = state.Version.Length > 0 ? L["Version"] + " " + state.Version : "";
    }

    public Strings L
    {
        get => l;
        private set
        {
            // News items hold the old Strings, so they are rebuilt, and ServerText is re-raised
            // because its text comes from L.
            if (Set(ref l, value))
            {
                RebuildNews();
                Raise(nameof(ServerText));
            }
        }
    }

    public RelayCommand PlayCommand { get; }
    public RelayCommand RetryCommand { get; }
    public RelayCommand RepairCommand { get; }
    public RelayCommand OpenSettingsCommand { get; }
    public RelayCommand OpenLinkCommand { get; }

    public string LogoText => Branding.LogoText;
    public string LogoBadge => Branding.LogoBadge;
    public string SiteUrl => "https://norvitecmt2.example/";
    public string RegisterUrl => "https://norvitecmt2.example/kayit";
    public string NewsUrl => "https://norvitecmt2.example/haberler";
    public string SupportUrl => "https://norvitecmt2.example/destek";
    public string DiscordUrl => Branding.DiscordUrl;
    /// <summary>
    /// An empty Discord link hides that button.
    /// </summary>
    public bool HasDiscord => DiscordUrl.Length > 0;

    public bool HasNews => News.Count > 0;

    /// <summary>Empty until the feed was asked; then whether the feed had no news or could not be loaded.</summary>
    public string NewsEmptyText
    {
        get
        {
            if (!newsLoaded) return "";
            // A feed whose News list exists but is empty shows NewsEmpty; a failed fetch or a feed
            // without News shows NewsUnavailable.
            return feed?.News != null ? L["NewsEmpty"] : L["NewsUnavailable"];
        }
    }

    public string StatusText
    {
        get => statusText;
        private set => Set(ref statusText, value);
    }

    public string DetailText
    {
        get => detailText;
        private set => Set(ref detailText, value);
    }

    public double Progress
    {
        get => progress;
        private set => Set(ref progress, value);
    }

    public bool ProgressVisible
    {
        get => progressVisible;
        private set => Set(ref progressVisible, value);
    }

    public string VersionText
    {
        get => versionText;
        private set => Set(ref versionText, value);
    }

    public bool Busy
    {
        get => busy;
        private set
        {
            // The command guards read Busy and CanPlay, so each change re-evaluates them.
            if (Set(ref busy, value)) RefreshCommands();
        }
    }

    public bool CanPlay
    {
        get => canPlay;
        private set
        {
            if (Set(ref canPlay, value)) RefreshCommands();
        }
    }

    public bool HasError
    {
        get => hasError;
        private set => Set(ref hasError, value);
    }

    public bool ShowRetry
    {
        get => showRetry;
        private set => Set(ref showRetry, value);
    }

    public bool? ServerOnline
    {
        get => serverOnline;
        private set
        {
            if (Set(ref serverOnline, value))
            {
                // ServerText, ServerUp and ServerDown all derive from serverOnline and get no
                // notice of their own.
                Raise(nameof(ServerText));
                Raise(nameof(ServerUp));
                Raise(nameof(ServerDown));
            }
        }
    }

    public bool ServerUp => serverOnline == true;
    public bool ServerDown => serverOnline == false;

    public string ServerText => serverOnline switch
    {
        true => OnlineText(),
        false => L["ServerOffline"],
        null => L["ServerUnknown"],
    };

    private string OnlineText()
    {
        // With channels CH1 and CH2 up and CH3 down this gives the online text, then " · CH1 CH2",
        // then " · " and ChannelsDown formatted with "CH3".
        var text = L["ServerOnline"];
        var up = ChannelNames(true);
        var down = ChannelNames(false);
        if (up.Length > 0) text += " · " + up;
        if (down.Length > 0) text += " · " + string.Format(L["ChannelsDown"], down);
        return text;
    }

    /// <summary>
    /// A missing feed, status or channel list yields an empty string, and null channel entries are
    /// skipped.
    /// </summary>
    private string ChannelNames(bool online)
        => string.Join(" ", feed?.Status?.Channels?.Where(c => c != null && c.Online == online).Select(c => c.Name)
            ?? Array.Empty<string>());

    public bool StartedByGame { get; init; }

    public bool SettingsOpen
    {
        get => settingsOpen;
        private set => Set(ref settingsOpen, value);
    }

    public SettingsViewModel? Settings
    {
        get => settings;
        private set => Set(ref settings, value);
    }

    public async Task StartAsync()
    {
        // The feed fetch starts before the update pass so both run at once; it is awaited only
        // after the update finishes.
        var feedTask = LoadFeedAsync();
        // The three report uploads run in order on the thread pool and nothing waits for them.
        _ = Task.Run(async () =>
        {
            await services.SendErrorReportsAsync(CancellationToken.None);
            await services.SendPerfReportsAsync(CancellationToken.None);
            await services.SendUpdateReportsAsync(CancellationToken.None);
        });
        await RunUpdateAsync(false);
        await feedTask;
    }

    private async Task LoadFeedAsync()
    {
        try
        {
            // Any fetch failure leaves feed null, which the news and server properties treat as
            // unavailable.
            feed = await services.FetchFeedAsync(CancellationToken.None);
        }
        catch (Exception ex)
        {
            Trace.WriteLine("feed failed: " + ex.Message);
            feed = null;
        }
        // Marks the fetch as done so NewsEmptyText stops being blank.
        newsLoaded = true;
        ServerOnline = feed?.Status?.Online;
        RebuildNews();
    }

    private void RebuildNews()
    {
        // Items are recreated rather than updated, so each gets the current Strings.
        News.Clear();
        foreach (var item in feed?.News ?? new List<LauncherFeed.NewsItem>())
        {
            if (item != null) News.Add(new NewsItemViewModel(item, l));
        }
        Raise(nameof(HasNews));
        Raise(nameof(NewsEmptyText));
    }
}
