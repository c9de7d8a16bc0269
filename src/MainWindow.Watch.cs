/*
 * Tracks the online status of the saved accounts and of the signed-in account. InitWatchAccounts
 * loads the store, draws the rows and starts a timer that calls RefreshWatchedAccountsAsync. A
 * refresh posts the saved keys to "watch/status" and stores each answer in watchStatusByKey under
 * its key. It also records online-to-offline changes per login in watchLastOnline and
 * watchDroppedAt, and sounds and flashes the window when an alerted login drops. Every refresh,
 * toggle or removal ends with RenderWatchedAccounts, which rebuilds all rows from watchStore and
 * the cached statuses.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace CalvoTia;

public partial class MainWindow
{
    /// <summary>
    /// Status key of the signed-in account; saved entries use their server-issued key, so the
    /// prefix keeps the two apart.
    /// </summary>
    private const string WatchSessionKeyPrefix = "session:";

    /// <summary>
    /// Created in InitWatchAccounts; each tick runs a refresh with automatic set to true.
    /// </summary>
    private DispatcherTimer? watchAccountsTimer;

    /// <summary>
    /// Set while a watch/status call is pending, so a timer tick and a click never overlap.
    /// </summary>
    private bool watchRefreshRunning;

    /// <summary>
    /// Time of the last successful refresh; null until the first one.
    /// </summary>
    private DateTime? watchUpdatedAt;

    /// <summary>
    /// Win32 call used only when an alerted login goes offline.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern bool FlashWindowEx(ref WatchFlashInfo info);

    private sealed class WatchStatusResponse : LauncherBaseResponse
    {
        /// <summary>
        /// One status per key sent, in the same order, then one for the signed-in account when the
        /// token went along.
        /// </summary>
        [JsonPropertyName("accounts")]
        public List<WatchAccountStatus>? Accounts { get; set; }
    }

    private void InitWatchAccounts()
    {
        // The store is loaded and drawn before any status arrives, so rows first show no status;
        // the first refresh comes one interval later.
        watchStore = LoadWatchedAccounts();
        RenderWatchedAccounts();
        watchAccountsTimer = new DispatcherTimer { Interval = WatchAccountsRefreshInterval };
        watchAccountsTimer.Tick += async (s, e) => await RefreshWatchedAccountsAsync(true);
        watchAccountsTimer.Start();
    }

    private void RenderWatchedAccounts()
    {
        panelWatchRows.Children.Clear();
        var rows = new List<WatchRowModel>();
        bool signedIn = !string.IsNullOrWhiteSpace(launcherApiToken);
        string sessionLogin = launcherAccountLogin ?? "";
        // The signed-in login gets a separate row only when it is not saved; for login "abc" its
        // status key is "session:abc".
        if (signedIn && !IsWatchLoginSaved(sessionLogin))
        {
            rows.Add(CreateWatchRow(sessionLogin, null, WatchSessionKeyPrefix + sessionLogin));
        }
        foreach (var entry in watchStore.Accounts)
        {
            // A saved signed-in account is this one row: the session badge, its saved key's status.
            var row = CreateWatchRow(entry.Login, entry.Key, entry.Key);
            row.IsSession = signedIn && entry.Login.Equals(sessionLogin, StringComparison.OrdinalIgnoreCase);
            rows.Add(row);
        }

        foreach (var row in rows)
        {
            // The row's edit callback reopens the add form prefilled with that row's login.
            panelWatchRows.Children.Add(WatchAccountsUi.BuildRow(row, T, localDirectory, ToggleWatchAlert, RemoveWatchedAccount,
                r => ShowWatchAddForm(r.Login)));
        }

        lblWatchEmpty.Text = T("watch.empty");
        // Counts only saved accounts, so the empty text still shows beside an unsaved session row.
        lblWatchEmpty.Visibility = watchStore.Accounts.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        // Online rows over all rows, e.g. one online among three rows gives 1 and 3.
        lblWatchSummary.Text = string.Format(T("watch.summary"), rows.Count(row => row.Status?.Online == true), rows.Count);
        lblWatchUpdated.Text = watchUpdatedAt.HasValue
            ? string.Format(T("watch.updatedAt"), watchUpdatedAt.Value.ToString("HH:mm"))
            : T("watch.refreshEvery");
    }

    private bool IsWatchLoginSaved(string login) =>
        watchStore.Accounts.Any(entry => entry.Login.Equals(login, StringComparison.OrdinalIgnoreCase));

    private WatchRowModel CreateWatchRow(string login, string? savedKey, string statusKey)
    {
        // A key with no answer yet leaves status null, and the row shows no status.
        watchStatusByKey.TryGetValue(statusKey, out var status);
        // IsSession starts true only for the unsaved session row; the render loop sets it again
        // for saved rows. DroppedAt is looked up by login, not by key.
        var row = new WatchRowModel
        {
            Login = login,
            SavedKey = savedKey,
            IsSession = savedKey == null,
            AlertOn = watchStore.AlertLogins.Contains(login, StringComparer.OrdinalIgnoreCase),
            Status = status,
            DroppedAt = watchDroppedAt.TryGetValue(login, out var droppedAt) ? droppedAt : null
        };
        var character = status?.Character;
        if (character != null)
        {
            // Same class colour and icon as the account page, read through a shell LauncherCharacter.
            var shell = new LauncherCharacter { ClassId = character.ClassId, ClassName = character.ClassName };
            row.ClassGlow = GetClassGlowColor(shell);
            row.ClassIcon = GetWatchClassIcon(shell);
        }
        return row;
    }

    private BitmapSource? GetWatchClassIcon(LauncherCharacter shell)
    {
        // Icons are cached per ClassId; a class with no icon file is not cached, so it is looked
        // up again on the next render.
        if (watchClassIcons.TryGetValue(shell.ClassId, out var icon))
        {
            return icon;
        }

        icon = CreateCharacterIconBitmap(shell);
        if (icon != null)
        {
            watchClassIcons[shell.ClassId] = icon;
        }
        return icon;
    }

    private void ToggleWatchAlert(WatchRowModel row)
    {
        // RemoveAll returning 0 means the login was not listed, so it is added; matching ignores
        // case either way.
        if (watchStore.AlertLogins.RemoveAll(login => login.Equals(row.Login, StringComparison.OrdinalIgnoreCase)) == 0)
        {
            watchStore.AlertLogins.Add(row.Login);
        }
        SaveWatchedAccounts();
        RenderWatchedAccounts();
    }

    private void RemoveWatchedAccount(WatchRowModel row)
    {
        watchStore.Accounts.RemoveAll(entry => entry.Key == row.SavedKey);
        // Dropping the cached status keeps a later row with the same key from showing an old
        // answer.
        watchStatusByKey.Remove(row.SavedKey!);
        SaveWatchedAccounts();
        RenderWatchedAccounts();
    }

    private async Task RefreshWatchedAccountsAsync(bool automatic)
    {
        // Skips when a refresh is already pending or there is neither a saved account nor a
        // session to ask about.
        if (watchRefreshRunning || (watchStore.Accounts.Count == 0 && string.IsNullOrWhiteSpace(launcherApiToken)))
        {
            return;
        }

        watchRefreshRunning = true;
        try
        {
            // Snapshot taken before the call, so entries added or removed meanwhile cannot shift
            // the answer's order.
            var entries = watchStore.Accounts.ToList();
            string sessionLogin = launcherAccountLogin ?? "";
            // The session's answer stands only for a login that is not saved; a saved one is read
            // from its own key.
            bool withSession = !string.IsNullOrWhiteSpace(launcherApiToken) && !IsWatchLoginSaved(sessionLogin);
            var keys = entries.Select(entry => entry.Key).ToList();

            // Only saved keys are sent; the session's status is the extra answer appended after
            // them.
            var result = await LauncherApiPost<WatchStatusResponse>("watch/status", new { keys });
            if (result?.Ok == true && result.Accounts != null)
            {
                bool alert = false;
                // Extra answers are ignored. With 2 saved entries and withSession, indexes 0 and 1
                // are saved accounts and 2 is the session.
                for (int i = 0; i < result.Accounts.Count && i < entries.Count + (withSession ? 1 : 0); i++)
                {
                    var status = result.Accounts[i];
                    bool isSession = i >= entries.Count;
                    string login = isSession ? sessionLogin : entries[i].Login;
                    watchStatusByKey[isSession ? WatchSessionKeyPrefix + sessionLogin : entries[i].Key] = status;

                    // The first reading of a login only records its state; a drop needs a known
                    // earlier online state.
                    if (watchLastOnline.TryGetValue(login, out bool wasOnline))
                    {
                        if (wasOnline && !status.Online)
                        {
                            // The drop time stays until the login is seen online again.
                            watchDroppedAt[login] = DateTime.Now;
                            alert |= watchStore.AlertLogins.Contains(login, StringComparer.OrdinalIgnoreCase);
                        }
                        else if (status.Online)
                        {
                            watchDroppedAt.Remove(login);
                        }
                    }
                    watchLastOnline[login] = status.Online;
                }

                // Set only on an ok answer, so a failed call keeps the previous time.
                watchUpdatedAt = DateTime.Now;
                if (alert)
                {
                    System.Media.SystemSounds.Exclamation.Play();
                    var flash = new WatchFlashInfo
                    {
                        cbSize = (uint)Marshal.SizeOf<WatchFlashInfo>(),
                        hwnd = new WindowInteropHelper(this).Handle,
                        // FLASHW_ALL | FLASHW_TIMERNOFG: caption and taskbar flash until the
                        // window comes to the foreground.
                        dwFlags = 3 | 12,
                        uCount = 5,
                        dwTimeout = 0
                    };
                    FlashWindowEx(ref flash);
                }
            }
        }
        catch (Exception ex)
        {
            Log("Minhas contas: erro ao atualizar status: " + ex.Message);
        }
        finally
        {
            // Cleared in finally so a thrown call cannot block later refreshes.
            watchRefreshRunning = false;
        }

        // Runs after failures too, so the rows always reflect the current store.
        RenderWatchedAccounts();
    }

    private void ShowWatchAddForm(string? login)
    {
        panelWatchAddForm.Visibility = Visibility.Visible;
        txtWatchLogin.Text = login ?? "";
        txtWatchPassword.Clear();
        SetWatchAddStatus(null, false);
        // A prefilled login comes from a row's edit action, so only the password remains to be
        // typed.
        if (!string.IsNullOrEmpty(login))
        {
            txtWatchPassword.Focus();
        }
        else
        {
            txtWatchLogin.Focus();
        }
    }
}
