/*
 * Holds every launcher text as a Turkish and English pair and returns the text for the chosen
 * language. Resolve turns a stored setting into "tr" or "en" and falls back to the system UI
 * language. For example, a null setting gives "tr" on a system whose two-letter UI language is
 * "tr" and "en" on a German one. The constructor fixes Language to one of the two codes, and the
 * indexer and the named properties then read from the shared static table T. Culture gives the
 * matching formatting culture, and Keys exposes every key in the table.
 */
using System.Globalization;

namespace Launcher.App;

/// <summary>
/// Başlatıcının iki dilli mesajları. Ayar değeri ("tr"/"en") sistem dilinin yerini alır.
/// </summary>
public sealed class Strings
{
    /// <summary>
    /// Lists the two codes that the constructor and Resolve accept. A code added here is not picked
    /// up by either of them, nor by the indexer, which only knows the Tr and En halves of each
    /// entry.
    /// </summary>
    public static readonly IReadOnlyList<string> Languages = ["tr", "en"];

    /// <summary>
    /// Always "tr" or "en" after construction, and every lookup branches on this value.
    /// </summary>
    public string Language { get; }

    public Strings(string language)
    {
        // Only the exact lowercase "tr" selects Turkish; "en", "TR", "tr-TR" or any other value
        // gives English. Unlike Resolve, the constructor never looks at the system language, so a
        // setting that should follow the system has to pass through Resolve first. This line is
        // the only place that enforces the two-value rule for Language.
        Language = language == "tr" ? "tr" : "en";
    }

    /// <summary>
    /// Ayar "tr" ya da "en" değilse dil, sistem arayüz dilinden türetilir.
    /// </summary>
    public static string Resolve(string? setting) => setting switch
    {
        "tr" => "tr",
        "en" => "en",
        _ => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "tr" ? "tr" : "en",
    };

    /// <summary>
    /// Turkish maps to tr-TR and English to en-GB. GetCultureInfo returns a cached read-only
    /// culture, so repeated reads are cheap and the result cannot be modified. Use it when
    /// formatting numbers, dates or templates such as ChannelsDown, so that separators match the
    /// language of the text.
    /// </summary>
    public CultureInfo Culture => CultureInfo.GetCultureInfo(Language == "tr" ? "tr-TR" : "en-GB");

    /// <summary>
    /// Looks up the key case-sensitively in T and picks the Tr or En half according to Language. A
    /// missing key returns the key itself instead of throwing, so this["Foo"] shows "Foo" on
    /// screen. A misspelt key in one of the named properties below fails in the same quiet way.
    /// </summary>
    public string this[string key] => T.TryGetValue(key, out var v)
        ? (Language == "tr" ? v.Tr : v.En)
        : key;

    /// <summary>
    /// Enumerates every key in the table. This includes the many keys that have no named property,
    /// such as status texts like "Connecting", error texts like "ErrOffline", and "Shadow0" to
    /// "Shadow5". Those keys can only be reached through the indexer.
    /// </summary>
    public static IEnumerable<string> Keys => T.Keys;

    /// <summary>
    /// Each named property forwards its own name as a key to the indexer and does a fresh
    /// dictionary lookup on every read. The compiler does not check the key strings, so renaming a
    /// table key without updating its property silently shows the key text.
    /// </summary>
    public string Play => this["Play"];
    public string Tagline => this["Tagline"];
    public string HeroLine => this["HeroLine"];
    public string Retry => this["Retry"];
    public string Repair => this["Repair"];
    public string Settings => this["Settings"];
    public string Minimize => this["Minimize"];
    public string Close => this["Close"];
    public string News => this["News"];
    public string AllNews => this["AllNews"];
    public string Pinned => this["Pinned"];
    public string Site => this["Site"];
    public string Register => this["Register"];
    public string Discord => this["Discord"];
    public string Support => this["Support"];
    public string Display => this["Display"];
    public string Resolution => this["Resolution"];
    public string DisplayMode => this["DisplayMode"];
    public string Shadows => this["Shadows"];
    public string Audio => this["Audio"];
    public string Music => this["Music"];
    public string Effects => this["Effects"];
    /// <summary>
    /// Named LanguageTitle because the Language property already holds the selected code. It still
    /// reads the "Language" key from the table.
    /// </summary>
    public string LanguageTitle => this["Language"];
    public string GameLanguage => this["GameLanguage"];
    public string LauncherLanguage => this["LauncherLanguage"];
    public string ClientKind => this["ClientKind"];
    public string Diagnostics => this["Diagnostics"];
    public string DiagnosticsNote => this["DiagnosticsNote"];
    public string PrivacyNotice => this["PrivacyNotice"];
    public string Save => this["Save"];
    public string Cancel => this["Cancel"];
    public string SettingsNote => this["SettingsNote"];
    public string UninstallTitle => this["UninstallTitle"];
    public string UninstallNote => this["UninstallNote"];
    public string UninstallButton => this["UninstallButton"];
    public string UninstallConfirm => this["UninstallConfirm"];
    public string UninstallYes => this["UninstallYes"];

    /// <summary>
    /// Shared static table that maps each key to its Turkish and English text; this two-part tuple
    /// shape is why the indexer supports exactly two languages. Keys use the default case-sensitive
    /// string comparer. Entries are assigned through the indexer initializer, so a repeated key
    /// silently keeps the last pair instead of throwing at startup. Texts with a {0} placeholder,
    /// such as "ChannelsDown", come back unformatted from the indexer and need string.Format by the
    /// caller, preferably with Culture.
    /// </summary>
    private static readonly Dictionary<string, (string Tr, string En)> T = new()
    {
        ["Play"] = ("OYNA", "PLAY"),
        ["Tagline"] = ("ÜÇ KRALLIK · TEK EFSANE", "THREE KINGDOMS · ONE LEGEND"),
        ["HeroLine"] = ("1–99 · OLDSCHOOL · KLASİK SİSTEM", "1–99 · OLDSCHOOL · CLASSIC SYSTEM"),

        ["Connecting"] = ("Güncelleme sunucusuna bağlanılıyor…", "Connecting to the update server…"),
        ["Checking"] = ("Oyun dosyaları kontrol ediliyor", "Checking game files"),
        ["Downloading"] = ("Güncelleme indiriliyor", "Downloading update"),
        ["Finishing"] = ("Tamamlanıyor…", "Finishing…"),
        ["Ready"] = ("Oyun hazır", "Ready to play"),
        ["UpToDate"] = ("Son sürüm yüklü", "Latest version installed"),
        ["ServerAhead"] = (
            "Sunucu daha yeni bir sürüme geçti, güncelleme birazdan yayınlanacak. Biraz sonra tekrar deneyin.",
            "The server already runs a newer version; the update will be published shortly. Please try again in a few minutes."),
        ["SelfUpdate"] = ("Başlatıcı güncelleniyor…", "Updating the launcher…"),
        ["RestartManually"] = ("Başlatıcı güncellendi. Kapatıp yeniden aç.", "The launcher was updated. Close it and open it again."),
        ["Starting"] = ("Oyun başlatılıyor…", "Starting the game…"),

        ["ErrOffline"] = ("Güncelleme sunucusuna ulaşılamadı.", "Cannot reach the update server."),
        ["ErrOfflinePlayable"] = ("Güncelleme sunucusuna ulaşılamadı. Yüklü sürümle oynayabilirsin.",
                                  "Cannot reach the update server. You can play the installed version."),
        ["ErrBadManifest"] = ("Güncelleme doğrulanamadı. Biraz sonra tekrar dene.", "The update could not be verified. Try again later."),
        ["ErrLocalIo"] = ("Oyun klasörüne yazılırken hata oldu. Diskte yer olduğundan emin olup tekrar dene.",
                          "Writing to the game folder failed. Make sure there is free disk space and retry."),
        ["ErrDownload"] = ("Bir dosya indirilemedi. Bağlantını kontrol edip tekrar dene.", "A file could not be downloaded. Check your connection and retry."),
        ["ErrFileInUse"] = ("Bir oyun dosyası kullanımda. Oyunu kapatıp tekrar dene.", "A game file is in use. Close the game and retry."),
        ["ErrAccess"] = ("Oyun klasörüne yazılamıyor. Oyunu \"Program Files\" dışındaki bir klasöre kur.",
                         "Cannot write to the game folder. Install the game outside \"Program Files\"."),
        ["ErrUnknown"] = ("Beklenmeyen bir hata oldu.", "Something went wrong."),
        ["ErrStart"] = ("Oyun başlatılamadı.", "The game could not be started."),
        ["ErrStartDenied"] = ("Oyunun açılması için Windows'un izin penceresinde \"Evet\" demelisin.",
                              "To start the game, answer \"Yes\" in the Windows permission prompt."),
        ["GameRunning"] = ("Oyun açık. Güncelleme için önce oyunu kapat.", "The game is running. Close it to update."),
        ["GameRunningPlay"] = ("Oyun açık. Yeni bir oyun penceresi açabilirsin.", "The game is running. You can open another game window."),
        ["GameRunningRepair"] = ("Onarmak için bütün oyun pencerelerini kapat.", "Close all game windows to repair the files."),
        ["GameRunningUpdate"] = ("Yeni güncelleme var. Yüklemek için bütün oyun pencerelerini kapat.", "An update is available. Close all game windows to install it."),
        ["Retry"] = ("Tekrar dene", "Retry"),
        ["Repair"] = ("Dosyaları onar", "Repair files"),
        ["Settings"] = ("Ayarlar", "Settings"),
        ["Version"] = ("Sürüm", "Version"),
        ["Minimize"] = ("Küçült", "Minimize"),
        ["Close"] = ("Kapat", "Close"),

        ["News"] = ("HABERLER", "NEWS"),
        ["AllNews"] = ("TÜMÜ", "ALL"),
        ["NewsEmpty"] = ("Henüz haber yok.", "No news yet."),
        ["NewsUnavailable"] = ("Haberler şu an yüklenemiyor.", "News cannot be loaded right now."),

        ["Pinned"] = ("SABİT", "PINNED"),
        ["ServerOnline"] = ("SUNUCU AÇIK", "SERVER ONLINE"),
        ["ServerOffline"] = ("SUNUCU KAPALI", "SERVER OFFLINE"),
        ["ServerUnknown"] = ("SUNUCU DURUMU BİLİNMİYOR", "SERVER STATUS UNKNOWN"),
        ["ChannelsDown"] = ("{0} KAPALI", "{0} OFFLINE"),
        ["Site"] = ("SİTE", "WEBSITE"),
        ["Register"] = ("KAYIT OL", "REGISTER"),
        ["Discord"] = ("DISCORD", "DISCORD"),
        ["Support"] = ("DESTEK", "SUPPORT"),

        ["Display"] = ("GÖRÜNTÜ", "DISPLAY"),
        ["Resolution"] = ("Çözünürlük", "Resolution"),
        ["DisplayMode"] = ("Ekran modu", "Display mode"),
        ["Windowed"] = ("Pencere", "Windowed"),
        ["Fullscreen"] = ("Tam ekran", "Fullscreen"),
        ["Shadows"] = ("Gölgeler", "Shadows"),
        ["Shadow0"] = ("Kapalı", "Off"),
        ["Shadow1"] = ("Çok düşük", "Very low"),
        ["Shadow2"] = ("Düşük", "Low"),
        ["Shadow3"] = ("Orta", "Medium"),
        ["Shadow4"] = ("Yüksek", "High"),
        ["Shadow5"] = ("Çok yüksek", "Very high"),
        ["ClientKind"] = ("İstemci", "Client"),
        ["Client32"] = ("Normal (32-bit)", "Standard (32-bit)"),
        ["ClientD3D8"] = ("Eski D3D8 (32-bit, yedek)", "Old D3D8 (32-bit, fallback)"),
        ["ClientD3D9"] = ("D3D9 (32-bit, deneme)", "D3D9 (32-bit, test)"),
        ["Client64"] = ("64-bit (D3D9, deneme)", "64-bit (D3D9, test)"),
        ["ClientBgfx"] = ("bgfx (32-bit, deneme)", "bgfx (32-bit, test)"),
        ["ClientBgfx64"] = ("bgfx (64-bit, deneme)", "bgfx (64-bit, test)"),

        ["Audio"] = ("SES", "AUDIO"),
        ["Music"] = ("Müzik", "Music"),
        ["Effects"] = ("Efektler", "Effects"),

        ["Language"] = ("DİL", "LANGUAGE"),
        ["GameLanguage"] = ("Oyun dili", "Game language"),
        ["LauncherLanguage"] = ("Başlatıcı dili", "Launcher language"),
        ["Automatic"] = ("Otomatik (sistem)", "Automatic (system)"),

        ["Save"] = ("KAYDET", "SAVE"),
        ["Cancel"] = ("VAZGEÇ", "CANCEL"),
        ["Saved"] = ("Ayarlar kaydedildi.", "Settings saved."),
        ["Diagnostics"] = ("Temel teknik veri", "Basic technical data"),
        ["DiagnosticsNote"] = (
            "Oyun hata verirse ya da kapanırsa hata kaydı, güncellemelerde indirme istatistiği (hangi sunucu çalıştı, hız, hatalı dosya) ve oyunun performans verisi (FPS, ekran kartı, işletim sistemi) ekibe gönderilir. Oyunu çalıştırmak ve hataları düzeltmek için gereklidir. Hesap adı ve dosya yollarındaki kullanıcı adı gönderilmez, IP adresin bu kayıtlarla saklanmaz.",
            "If the game shows an error or crashes its error log, download statistics of updates (which server worked, speed, failed files) and the game's performance data (FPS, graphics card, operating system) are sent to the team. They are needed to run the game and fix errors. No account name and no user name from file paths are sent; your IP address is not stored with them."),
        ["PrivacyNotice"] = ("KVKK Aydınlatma Metni", "Privacy notice (KVKK)"),
        ["SaveFailed"] = ("Ayarlar kaydedilemedi.", "Settings could not be saved."),
        ["ErrNoPlatformGame"] = (
            "Bu sürümün Mac oyunu henüz yayınlanmadı. Biraz sonra tekrar dene.",
            "This release has no Mac game yet. Please try again later."),
        ["UninstallTitle"] = ("Oyunu kaldır", "Uninstall the game"),
        ["UninstallNote"] = (
            "Oyun dosyalarını, oyun ayarlarını ve kayıtlı girişi bu Mac'ten siler (yaklaşık 3 GB). Hesabın ve karakterlerin sunucuda kalır.",
            "Deletes the game files, game settings and saved login from this Mac (about 3 GB). Your account and characters stay on the server."),
        ["UninstallButton"] = ("Oyunu kaldır…", "Uninstall…"),
        ["UninstallConfirm"] = ("Oyun dosyaları silinecek. Emin misin?", "The game files will be deleted. Are you sure?"),
        ["UninstallYes"] = ("Evet, sil", "Yes, delete"),
        ["UninstallGameRunning"] = ("Oyun açık. Kaldırmak için önce bütün oyun pencerelerini kapat.", "The game is running. Close all game windows first."),
        ["UninstallFailed"] = ("Oyun dosyaları silinemedi.", "The game files could not be deleted."),
        ["Uninstalled"] = ("Oyun dosyaları silindi. Bitirmek için NorvitecMT2'yi Çöp'e taşı.", "Game files deleted. To finish, move NorvitecMT2 to the Trash."),

        ["SettingsNote"] = ("Değişiklikler oyun bir sonraki açılışında geçerli olur.", "Changes apply the next time the game starts."),
    };
}
