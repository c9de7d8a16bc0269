using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CalvoTia;

/// <summary>
/// One entry of the watch server's account list — an account's current
/// in-game status.
/// </summary>
internal sealed class WatchAccountStatus
{
    /// <summary>
    /// Login is declared non-nullable but gets no default, so it stays null when the JSON omits it.
    /// </summary>
    [JsonPropertyName("login")]
    public string Login { get; set; }

    [JsonPropertyName("online")]
    public bool Online { get; set; }

    [JsonPropertyName("state")]
    public string State { get; set; } = "";

    [JsonPropertyName("server")]
    public string? Server { get; set; }

    /// <summary>
    /// Null when the server sends no value for that state.
    /// </summary>
    [JsonPropertyName("online_seconds")]
    public long? OnlineSeconds { get; set; }

    [JsonPropertyName("offline_seconds")]
    public long? OfflineSeconds { get; set; }

    [JsonPropertyName("character")]
    public WatchCharacter? Character { get; set; }
}

/// <summary>
/// The character a watched account is playing, as the watch server reports it; Map is the map
/// number and X, Y the position on it.
/// </summary>
internal sealed class WatchCharacter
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

    [JsonPropertyName("map")]
    public int Map { get; set; }

    [JsonPropertyName("x")]
    public int X { get; set; }

    [JsonPropertyName("y")]
    public int Y { get; set; }
}

/// <summary>
/// A saved account of the watch list: its login and the read-only key the server issued for it.
/// </summary>
internal sealed class WatchedAccountEntry
{
    public string Login { get; set; } = "";
    public string Key { get; set; } = "";
    public DateTimeOffset AddedAt { get; set; }
    public DateTimeOffset ExpiresAt { get; set; }
}

/// <summary>
/// Persisted list of watched accounts and the logins that have alerts enabled.
/// </summary>
internal sealed class WatchedAccountsStore
{
    /// <summary>
    /// Both lists start empty so a file missing either key still deserializes to usable lists.
    /// </summary>
    public List<WatchedAccountEntry> Accounts { get; set; } = new();
    /// <summary>
    /// Logins listed here have alerts on; entries are plain strings, kept apart from Accounts.
    /// </summary>
    public List<string> AlertLogins { get; set; } = new();
}

/// <summary>
/// One row in the watched-accounts table: an account's status together with
/// its saved-entry key and per-row UI state.
/// </summary>
internal sealed class WatchRowModel
{
    public string Login { get; set; } = "";
    /// <summary>
    /// The saved entry's key, or null for a session-only row.
    /// </summary>
    public string? SavedKey { get; set; }
    public bool IsSession { get; set; }
    public bool AlertOn { get; set; }
    public WatchAccountStatus? Status { get; set; }
    /// <summary>
    /// Null while the account has not been dropped.
    /// </summary>
    public DateTime? DroppedAt { get; set; } = null;
    /// <summary>
    /// The row's class icon; null until it has been loaded.
    /// </summary>
    public BitmapSource? ClassIcon { get; set; }
    /// <summary>
    /// Fallback glow, the same brown as the dialog border, until a class-specific colour is set.
    /// </summary>
    public Color ClassGlow { get; set; } = Color.FromRgb(0x4A, 0x3A, 0x27);

    /// <summary>
    /// Derived from SavedKey, so a session-only row with a null key is never treated as saved.
    /// </summary>
    public bool IsSaved => SavedKey != null;
}
