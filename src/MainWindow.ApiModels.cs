/*
 * Holds the launcher window's fixed addresses, shared static resources and the data shapes used to
 * talk to the launcher API and to bind the UI. API replies are read from JSON into response
 * classes: each one extends a base reply carrying the ok/error/message/build/delivery fields and
 * adds its own payload, such as account, characters, rewards, class-change options, inventory or
 * warehouse. Nested types (account, balances, VIP, character, equipment slot, reward calendar) are
 * shared between those replies. The view-model classes are plain settable objects for WPF binding.
 * Static members (HTTP client, bitmap cache, JSON options, culture) are created once per process
 * and shared by every window instance.
 */
using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;
using TorteLixCatalog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.IO.Compression;
namespace CalvoTia;

public partial class MainWindow : Window
{
    /// <summary>
    /// The only host update, banner and launcher API addresses may point at.
    /// </summary>
    private const string UpdateHost = "update.launcher.example";
    /// <summary>
    /// The two base addresses are built by constant concatenation, so the app address is the site
    /// address plus "/tortelix", and the item image folder and its fallback image hang off that.
    /// </summary>
    private const string TortelixSiteBaseUrl = "https://www.tortelix.example";
    private const string TortelixAppBaseUrl = TortelixSiteBaseUrl + "/tortelix";
    /// <summary>
    /// Item icons live at {ItemImageBaseUrl}/{section}/{index}.webp.
    /// </summary>
    private const string ItemImageBaseUrl = TortelixAppBaseUrl + "/resources/images/items";
    /// <summary>
    /// The fallback image sits directly in the items folder, outside the {section}/{index} layout
    /// used for real items.
    /// </summary>
    private const string FallbackItemImageUrl = ItemImageBaseUrl + "/unknown.webp";
    private const string GrimorioRemoteUrl = "https://www.game-portal.example/portal/grimorio";
    /// <summary>
    /// Inventory and vault cells are 32 px, so the 8-column grid is 256 px wide.
    /// </summary>
    private const double InventoryGridCellSize = 32d;
    /// <summary>
    /// Upper bound on how many watched accounts are kept.
    /// </summary>
    private const int WatchAccountsMaxSaved = 10;
    /// <summary>
    /// Period between refreshes of the watched accounts, one minute.
    /// </summary>
    private static readonly TimeSpan WatchAccountsRefreshInterval = TimeSpan.FromSeconds(60);
    /// <summary>
    /// Nothing assigns this field after type initialization, so whatever is gated on it stays off
    /// unless this initializer is changed.
    /// </summary>
    private static readonly bool PreLaunchEnvironmentScanEnabled = false;

    /// <summary>
    /// One client shared by every window for the life of the process, created once when the type
    /// initializes; reusing a single HttpClient avoids opening a new connection pool per request.
    /// </summary>
    private static readonly HttpClient UpdateHttpClient = CreateUpdateHttpClient();

    /// <summary>
    /// Attached boolean registered with MainWindow as owner; it starts false on every element, so
    /// it works as a per-element flag that stays set once code marks it true.
    /// </summary>
    private static readonly DependencyProperty ItemImageBackgroundCleanedProperty =
        DependencyProperty.RegisterAttached(
            "ItemImageBackgroundCleaned",
            typeof(bool),
            typeof(MainWindow),
            new PropertyMetadata(false));

    /// <summary>
    /// Static, so decoded bitmaps are shared by all windows and kept for the whole process; keys
    /// compare ignoring case, so two keys that differ only in letter case map to one entry.
    /// </summary>
    private static readonly Dictionary<string, BitmapSource> itemBitmapCache
        = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// GetCultureInfo returns a cached read-only culture, so it is safe to hold in a static field.
    /// </summary>
    private static readonly CultureInfo PtBrCulture = CultureInfo.GetCultureInfo("pt-BR");

    /// <summary>
    /// Membership ignores case, so "PT-br" counts as supported; LocalizedText.Get also has branches
    /// for ko-KR, zh-CN and ru-RU, which are not listed here.
    /// </summary>
    private static readonly HashSet<string> SupportedLauncherLanguages = new(StringComparer.OrdinalIgnoreCase)
    {
        "pt-BR",
        "en-US",
        "es-ES",
        "vi-VN"
    };

    /// <summary>
    /// Five banner images on the update host, kept in this order.
    /// </summary>
    private static readonly string[] DefaultHomeBannerUrls =
    {
        "https://update.launcher.example/launcher/banner/1.21.png",
        "https://update.launcher.example/launcher/banner/1.20.png",
        "https://update.launcher.example/launcher/banner/1.11.png",
        "https://update.launcher.example/launcher/banner/1.09.png",
        "https://update.launcher.example/launcher/banner/1.12.png"
    };

    /// <summary>
    /// Each prefix ends with a slash, so a path like "/launcherX/a" does not match "/launcher/";
    /// "/launcher-api/" is listed on its own because it does not start with "/launcher/".
    /// </summary>
    private static readonly string[] AllowedUpdatePrefixes =
    {
        "/updates/",
        "/launcher/",
        "/launcher-api/"
    };

    /// <summary>
    /// Case-insensitive matching lets JSON keys such as "imageUrl" or "ImageURL" fill the
    /// Pascal-case properties of types like BannerConfig that carry no JsonPropertyName attributes.
    /// </summary>
    private static readonly JsonSerializerOptions LauncherJsonOptions = new()
    {
        PropertyNameCaseInsensitive = true
    };

    /// <summary>
    /// One text in up to seven languages; Portuguese (PtBR) is the base every other language falls
    /// back to.
    /// </summary>
    private class LocalizedText
    {
        public string PtBR { get; set; }
        public string EnUS { get; set; }
        public string EsES { get; set; }
        public string KoKR { get; set; }
        public string ZhCN { get; set; }
        public string ViVN { get; set; }
        public string RuRU { get; set; }

        public string Get(string lang)
        {
            // The match is exact and case-sensitive, so "en-us" falls to the default arm. For
            // "en-US" with EnUS = "  " and PtBR = "Olá" the result is "Olá"; with PtBR also null
            // it is "". The default arm returns PtBR as is, even when it is only whitespace.
            return lang switch
            {
                "en-US" => string.IsNullOrWhiteSpace(EnUS) ? PtBR ?? "" : EnUS,
                "es-ES" => string.IsNullOrWhiteSpace(EsES) ? PtBR ?? "" : EsES,
                "ko-KR" => string.IsNullOrWhiteSpace(KoKR) ? PtBR ?? "" : KoKR,
                "zh-CN" => string.IsNullOrWhiteSpace(ZhCN) ? PtBR ?? "" : ZhCN,
                "vi-VN" => string.IsNullOrWhiteSpace(ViVN) ? PtBR ?? "" : ViVN,
                "ru-RU" => string.IsNullOrWhiteSpace(RuRU) ? PtBR ?? "" : RuRU,
                _ => PtBR ?? ""
            };
        }
    }

    private class NewsRawItem
    {
        public string Date { get; set; } = "";
        /// <summary>
        /// Title and Description start as empty LocalizedText objects, so Get can be called on them
        /// when the JSON omits these keys; an explicit JSON null still replaces them with null.
        /// </summary>
        public LocalizedText Title { get; set; } = new();
        public LocalizedText Description { get; set; } = new();
    }

    /// <summary>
    /// When a field is absent from the input, the initializer values stand: a 5-second slide
    /// interval, closing allowed, inactive, and an empty slide list.
    /// </summary>
    private class BannerConfig
    {
        public bool Active { get; set; }
        public string Version { get; set; } = "";
        public string ImageUrl { get; set; } = "";
        public string LinkUrl { get; set; } = "";
        public bool ShowOnce { get; set; }
        public int IntervalSeconds { get; set; } = 5;
        public bool CanClose { get; set; } = true;
        public List<BannerSlideConfig> Slides { get; set; } = new();
    }

    private class BannerSlideConfig
    {
        public string ImageUrl { get; set; } = "";
        public string LinkUrl { get; set; } = "";
    }

    private sealed class LauncherSavedSession
    {
        public string Token { get; set; }
        public string Account { get; set; }
        /// <summary>
        /// ExpiresAt is not nullable, so a session read without it holds DateTimeOffset.MinValue.
        /// </summary>
        public DateTimeOffset ExpiresAt { get; set; }
    }

    private sealed class LauncherCredentialSlot
    {
        public string Login { get; set; }
        public string Password { get; set; }
        public DateTimeOffset SavedAt { get; set; }
    }

    /// <summary>
    /// Appends a code only if it is non-blank and not already present ignoring case; the check is a
    /// linear scan of the list. With codes ["ABC"], "abc" and " " are skipped and "Abd" is
    /// appended, and the first spelling seen is the one kept.
    /// </summary>
    private static void AddDistinctCode(string code, ref DistinctCodeCollector collector)
    {
        if (!string.IsNullOrWhiteSpace(code)
            && !collector.codes.Contains(code, StringComparer.OrdinalIgnoreCase))
        {
            collector.codes.Add(code);
        }
    }

    /// <summary>
    /// Records compare by value, so two items with the same name, slot and size are equal; Slot is
    /// nullable to tell "no slot" from slot 0.
    /// </summary>
    private sealed record CatalogItem(
    string Name,
    int? Slot,
    int Width,
    int Height);

    /// <summary>
    /// Every API reply extends this type, so the ok flag and error/message text can be read the
    /// same way whatever the endpoint.
    /// </summary>
    private class LauncherBaseResponse
    {
        [JsonPropertyName("ok")]
        public bool Ok { get; set; }

        [JsonPropertyName("error")]
        public string Error { get; set; }

        [JsonPropertyName("message")]
        public string Message { get; set; }

        [JsonPropertyName("build")]
        public string Build { get; set; }

        [JsonPropertyName("delivery")]
        public string Delivery { get; set; }
    }

    private sealed class LauncherLoginResponse : LauncherBaseResponse
    {
        [JsonPropertyName("token")]
        public string Token { get; set; }

        /// <summary>
        /// Non-nullable, so a missing "expires_at" leaves DateTimeOffset.MinValue and an explicit
        /// null makes System.Text.Json throw; WatchAddResponse uses a nullable type for the same
        /// key.
        /// </summary>
        [JsonPropertyName("expires_at")]
        public DateTimeOffset ExpiresAt { get; set; }

        [JsonPropertyName("account")]
        public LauncherAccount Account { get; set; }

        [JsonPropertyName("characters")]
        public List<LauncherCharacter> Characters { get; set; }

        [JsonPropertyName("reward")]
        public LauncherReward Reward { get; set; }
    }

    private sealed class LauncherProfileResponse : LauncherBaseResponse
    {
        [JsonPropertyName("account")]
        public LauncherAccount Account { get; set; }

        [JsonPropertyName("characters")]
        public List<LauncherCharacter> Characters { get; set; }
    }

    private sealed class LauncherRewardStatusResponse : LauncherBaseResponse
    {
        [JsonPropertyName("reward")]
        public LauncherReward Reward { get; set; }
    }

    /// <summary>
    /// All three counts default to 0 when the server leaves them out, which cannot be told apart
    /// from a real zero.
    /// </summary>
    private sealed class LauncherServerStatusResponse : LauncherBaseResponse
    {
        [JsonPropertyName("accounts_online")]
        public int AccountsOnline { get; set; }

        [JsonPropertyName("online_multiplier")]
        public int OnlineMultiplier { get; set; }

        [JsonPropertyName("players_online")]
        public int PlayersOnline { get; set; }
    }

    private sealed class LauncherRewardClaimResponse : LauncherBaseResponse
    {
        [JsonPropertyName("reward")]
        public LauncherReward Reward { get; set; }

        /// <summary>
        /// Nullable, so a claim reply without an item leaves this null rather than an empty object.
        /// </summary>
        [JsonPropertyName("item")]
        public LauncherRewardItem? Item { get; set; }

        /// <summary>
        /// Calendar day the claim was made for; null when the server does not say.
        /// </summary>
        [JsonPropertyName("day_index")]
        public int? DayIndex { get; set; }
    }

    private sealed class LauncherRewardItem
    {
        [JsonPropertyName("name")]
        public string? Name { get; set; }

        [JsonPropertyName("image_url")]
        public string? ImageUrl { get; set; }
    }

    private sealed class WatchAddResponse : LauncherBaseResponse
    {
        [JsonPropertyName("key")]
        public string Key { get; set; }

        [JsonPropertyName("login")]
        public string Login { get; set; }

        /// <summary>
        /// Nullable, so an absent or null expiry reads as null instead of failing.
        /// </summary>
        [JsonPropertyName("expires_at")]
        public DateTimeOffset? ExpiresAt { get; set; }
    }

    private sealed class LauncherClassChangeOptionsResponse : LauncherBaseResponse
    {
        /// <summary>
        /// Price, currency and warning come once for the whole reply, not per class.
        /// </summary>
        [JsonPropertyName("price")]
        public decimal Price { get; set; }

        [JsonPropertyName("currency")]
        public string Currency { get; set; }

        [JsonPropertyName("warning")]
        public string Warning { get; set; }

        [JsonPropertyName("classes")]
        public List<LauncherClassChangeOption> Classes { get; set; }
    }

    private sealed class LauncherClassChangeResponse : LauncherBaseResponse
    {
        [JsonPropertyName("character")]
        public string Character { get; set; }

        [JsonPropertyName("old_class_id")]
        public int? OldClassId { get; set; }

        [JsonPropertyName("new_class_id")]
        public int? NewClassId { get; set; }
    }

    private sealed class LauncherClassChangeOption
    {
        [JsonPropertyName("class_id")]
        public int ClassId { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; } = "";

        /// <summary>
        /// A class entry without "enabled" counts as selectable.
        /// </summary>
        [JsonPropertyName("enabled")]
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// JsonIgnore means these three are never read from a class entry; they keep whatever is
        /// assigned after deserialization, with Currency starting as "WCoin".
        /// </summary>
        [JsonIgnore]
        public decimal Price { get; set; }

        [JsonIgnore]
        public string Currency { get; set; } = "WCoin";

        [JsonIgnore]
        public string Warning { get; set; }

        [JsonIgnore]
        public string DisplayName => Name;

        /// <summary>
        /// A WPF list or combo box item shown without a template or display path uses ToString, so
        /// it displays the class name.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }
    }

    private sealed class LauncherInventoryResponse : LauncherBaseResponse
    {
        [JsonPropertyName("account")]
        public LauncherAccount Account { get; set; }

        [JsonPropertyName("characters")]
        public List<LauncherInventoryCharacter> Characters { get; set; }
    }

    private sealed class LauncherWarehouseResponse : LauncherBaseResponse
    {
        [JsonPropertyName("account")]
        public LauncherAccount Account { get; set; }

        [JsonPropertyName("warehouse")]
        public LauncherWarehouse Warehouse { get; set; }
    }

    private sealed class LauncherAccount
    {
        [JsonPropertyName("login")]
        public string Login { get; set; }

        [JsonPropertyName("balances")]
        public LauncherBalances Balances { get; set; }

        [JsonPropertyName("vip")]
        public LauncherVip Vip { get; set; }

        [JsonPropertyName("last_logins")]
        public List<LauncherLastLogin> LastLogins { get; set; }
    }

    /// <summary>
    /// Each amount is paired with an availability flag; a missing flag reads as false, which
    /// separates "not available" from a real balance of 0.
    /// </summary>
    private sealed class LauncherBalances
    {
        [JsonPropertyName("currency_available")]
        public bool CurrencyAvailable { get; set; }

        [JsonPropertyName("currency")]
        public decimal Currency { get; set; }

        [JsonPropertyName("wcoin_available")]
        public bool WCoinAvailable { get; set; }

        [JsonPropertyName("wcoin")]
        public decimal WCoin { get; set; }

        [JsonPropertyName("ruud_available")]
        public bool RuudAvailable { get; set; }

        [JsonPropertyName("ruud")]
        public decimal Ruud { get; set; }

        [JsonPropertyName("zen_available")]
        public bool ZenAvailable { get; set; }

        [JsonPropertyName("zen")]
        public decimal Zen { get; set; }
    }

    private sealed class LauncherVip
    {
        [JsonPropertyName("available")]
        public bool Available { get; set; }

        [JsonPropertyName("active")]
        public bool Active { get; set; }

        [JsonPropertyName("type_id")]
        public int TypeId { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        /// <summary>
        /// The expiry is kept as raw text, while SecondsRemaining is nullable so "unknown" differs
        /// from 0 seconds left.
        /// </summary>
        [JsonPropertyName("expires_at")]
        public string ExpiresAt { get; set; }

        [JsonPropertyName("seconds_remaining")]
        public double? SecondsRemaining { get; set; }
    }

    private sealed class LauncherLastLogin
    {
        [JsonPropertyName("server")]
        public string Server { get; set; }

        [JsonPropertyName("character")]
        public string Character { get; set; }

        [JsonPropertyName("connected_at")]
        public string ConnectedAt { get; set; }

        [JsonPropertyName("disconnected_at")]
        public string DisconnectedAt { get; set; }

        [JsonPropertyName("ip")]
        public string Ip { get; set; }
    }

    private sealed class LauncherCharacter
    {
        [JsonPropertyName("name")]
        public string Name { get; set; } = "";

        [JsonPropertyName("class_id")]
        public int ClassId { get; set; }

        [JsonPropertyName("class_name")]
        public string ClassName { get; set; } = "";

        [JsonPropertyName("level")]
        public int Level { get; set; }

        [JsonPropertyName("master_level")]
        public int MasterLevel { get; set; }

        [JsonPropertyName("total_level")]
        public int TotalLevel { get; set; }

        [JsonPropertyName("resets")]
        public int Resets { get; set; }

        [JsonPropertyName("master_resets")]
        public int MasterResets { get; set; }

        /// <summary>
        /// Equipment is keyed by string and has no initializer, so it is null when the reply lacks
        /// "equipment".
        /// </summary>
        [JsonPropertyName("equipment")]
        public Dictionary<string, LauncherEquipmentSlot> Equipment { get; set; }

        public override string ToString()
        {
            // Passes the name together with a Portuguese default word to SafeText.
            return SafeText(Name, "Personagem");
        }
    }

    private sealed class LauncherInventoryCharacter
    {
        [JsonPropertyName("name")]
        public string Name { get; set; } = "";

        [JsonPropertyName("slots")]
        public List<LauncherEquipmentSlot> Slots { get; set; }

        public override string ToString()
        {
            return SafeText(Name, "Personagem");
        }
    }

    private sealed class LauncherWarehouse
    {
        [JsonPropertyName("available")]
        public bool Available { get; set; }

        /// <summary>
        /// Int32, so a money value beyond its range makes deserialization throw.
        /// </summary>
        [JsonPropertyName("money")]
        public int Money { get; set; }

        [JsonPropertyName("slots")]
        public List<LauncherEquipmentSlot> Slots { get; set; }
    }

    private sealed class LauncherEquipmentSlot
    {
        [JsonPropertyName("slot")]
        public int Slot { get; set; }

        [JsonPropertyName("position")]
        public int Position { get; set; }

        /// <summary>
        /// Section and Index are nullable so a slot without them differs from section 0, index 0.
        /// </summary>
        [JsonPropertyName("section")]
        public int? Section { get; set; }

        [JsonPropertyName("index")]
        public int? Index { get; set; }

        [JsonPropertyName("hex")]
        public string Hex { get; set; }

        /// <summary>
        /// The empty flag is separate from the item fields, so a slot can be marked empty while its
        /// other fields keep their defaults.
        /// </summary>
        [JsonPropertyName("empty")]
        public bool Empty { get; set; }

        [JsonPropertyName("level")]
        public int Level { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("display_name")]
        public string DisplayName { get; set; }

        [JsonPropertyName("image_url")]
        public string ImageUrl { get; set; }
    }

    /// <summary>
    /// Plain properties with no change notification, so bindings read them once; a new instance is
    /// needed to show changed values.
    /// </summary>
    public sealed class LauncherEquipmentSlotViewModel
    {
        public string Key { get; set; } = "";
        public string ShortName { get; set; } = "";
        public string DisplayCode { get; set; } = "";
        public string Tooltip { get; set; } = "";
        public Brush DisplayBrush { get; set; } = Brushes.Gray;
        public ImageSource IconSource { get; set; }
        public string FallbackIconSource { get; set; }
        /// <summary>
        /// Size starts as one 32 px grid cell, and the position starts at 0,0, the grid's top-left.
        /// </summary>
        public double CanvasWidth { get; set; } = InventoryGridCellSize;
        public double CanvasHeight { get; set; } = InventoryGridCellSize;
        public double CanvasLeft { get; set; }
        public double CanvasTop { get; set; }
    }

    /// <summary>
    /// Like the slot view model, it raises no change notifications; brushes default to gray with a
    /// transparent background.
    /// </summary>
    public sealed class MonthlyRewardDayViewModel
    {
        public string DayLabel { get; set; } = "";
        public string RewardName { get; set; } = "";
        public string RewardDetail { get; set; } = "";
        public ImageSource RewardIconSource { get; set; }
        public string RewardFallbackIconSource { get; set; } = "";
        public string StateLabel { get; set; } = "";
        public string Tooltip { get; set; } = "";
        public int Day { get; set; }
        public Brush StateBrush { get; set; } = Brushes.Gray;
        public Brush BorderBrush { get; set; } = Brushes.Gray;
        public Brush BackgroundBrush { get; set; } = Brushes.Transparent;
    }

    /// <summary>
    /// The calendar day the monthly claim is for, with its state against today.
    /// </summary>
    private sealed class MonthlyRewardDayState
    {
        /// <summary>
        /// IsToday, IsPast and IsFuture are separate flags, and nothing here keeps exactly one of
        /// them true.
        /// </summary>
        public bool IsToday { get; set; }
        public bool IsPast { get; set; }
        public bool IsFuture { get; set; }
        public bool Claimed { get; set; }
        public bool Available { get; set; }
        public string State { get; set; } = "";
        public bool CanGive { get; set; }
        public string? CharacterName { get; set; }
        public string? ItemName { get; set; }
        public string? ItemImageUrl { get; set; }
    }

    /// <summary>
    /// Immutable: the day, name and detail are set only by the constructor.
    /// </summary>
    private sealed class MonthlyRewardDefinition
    {
        public MonthlyRewardDefinition(int day, string name, string detail)
        {
            Day = day;
            Name = name;
            Detail = detail;
        }

        public int Day { get; }
        public string Name { get; }
        public string Detail { get; }
    }

    public sealed class AccountLastLoginViewModel
    {
        public string Title { get; set; } = "";
        public string Detail { get; set; } = "";
    }

    private sealed class LauncherReward
    {
        [JsonPropertyName("key")]
        public string Key { get; set; }

        [JsonPropertyName("title")]
        public string Title { get; set; }

        [JsonPropertyName("claimed_today")]
        public bool ClaimedToday { get; set; }

        [JsonPropertyName("can_claim")]
        public bool CanClaim { get; set; }

        [JsonPropertyName("vip_required")]
        public bool VipRequired { get; set; }

        [JsonPropertyName("vip_active")]
        public bool VipActive { get; set; }

        [JsonPropertyName("blocked_reason")]
        public string BlockedReason { get; set; }

        [JsonPropertyName("level_requirement_met")]
        public bool LevelRequirementMet { get; set; }

        [JsonPropertyName("highest_total_level")]
        public int HighestTotalLevel { get; set; }

        [JsonPropertyName("eligible_character")]
        public string EligibleCharacter { get; set; }

        [JsonPropertyName("message")]
        public string Message { get; set; }

        /// <summary>
        /// Nullable, so a reply without "today_day" is distinguishable from day 0.
        /// </summary>
        [JsonPropertyName("today_day")]
        public int? TodayDay { get; set; }

        /// <summary>
        /// No initializer, so Calendar is null when the reply omits it.
        /// </summary>
        [JsonPropertyName("calendar")]
        public List<LauncherRewardCalendarItem> Calendar { get; set; }
    }

    /// <summary>
    /// Name and Detail start as "", so an entry missing them still yields non-null text.
    /// </summary>
    private sealed class LauncherRewardCalendarItem
    {
        [JsonPropertyName("day")]
        public int Day { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; } = "";

        [JsonPropertyName("detail")]
        public string Detail { get; set; } = "";
    }
}
