/*
 * Drives the launcher window's account state and the game start path. Server reward data is mapped
 * onto three matching sets of labels and buttons (daily panel, account page, home hub) plus the
 * monthly collect button. Logout puts every account control back into the offline state. Login
 * slots, the API session and the chosen language are stored in a per-user folder under local
 * application data; slots and session are DPAPI-protected and base64-encoded. Starting the game
 * needs a finished update and a clean security scan run on a worker thread, then writes a signed
 * launch token and starts the client with it; isGameLaunching, toggled by BeginGameLaunch and
 * CancelGameLaunch, drives the play buttons.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Linq;
using CalvoTia.Methods;
using CalvoTia.Models;

namespace CalvoTia
{
    public partial class MainWindow
    {
        /// <summary>
        /// Stores the reward and rebuilds the monthly grid before anything else, so a null reward
        /// still clears the calendar. Branches are checked in a fixed order: null, vip_required,
        /// character_level_required, CanClaim, then claimed. In every non-null branch the three
        /// view buttons stay enabled with the view-rewards caption, so the calendar can always be
        /// opened. Only btnMonthlyRewardCollect reflects whether a claim can actually be made.
        /// </summary>
        private void ApplyRewardStatus(LauncherReward reward)
        {
            currentLauncherReward = reward;
            BuildMonthlyRewards(reward);
            if (reward == null)
            {
                lblDailyRewardStatus.Text = T("reward.unavailable");
                lblAccountPageRewardStatus.Text = T("reward.unavailable");
                lblHomeRewardTitleHub.Text = T("reward.daily");
                lblHomeRewardStatusHub.Text = T("reward.unavailable");
                btnClaimDailyReward.IsEnabled = false;
                btnAccountPageClaimReward.IsEnabled = false;
                btnHomeRewardHub.IsEnabled = false;
                btnMonthlyRewardCollect.IsEnabled = false;
                return;
            }

            // A blank or whitespace title falls back to the localized daily text, and the other
            // two title labels copy that result so all three stay identical.
            lblDailyRewardTitle.Text = string.IsNullOrWhiteSpace(reward.Title) ? T("reward.daily") : reward.Title;
            lblAccountPageRewardTitle.Text = lblDailyRewardTitle.Text;
            lblHomeRewardTitleHub.Text = lblDailyRewardTitle.Text;

            // The blocked reason is checked before CanClaim, so a reward marked vip_required shows
            // VIP-only and keeps collect disabled even if CanClaim is true. The match ignores
            // case.
            if (string.Equals(reward.BlockedReason, "vip_required", StringComparison.OrdinalIgnoreCase))
            {
                lblDailyRewardStatus.Text = T("reward.vipOnly");
                lblAccountPageRewardStatus.Text = T("reward.vipOnly");
                lblHomeRewardStatusHub.Text = T("reward.vipOnly");
                btnClaimDailyReward.IsEnabled = true;
                btnAccountPageClaimReward.IsEnabled = true;
                btnHomeRewardHub.IsEnabled = true;
                btnMonthlyRewardCollect.IsEnabled = false;
                btnClaimDailyReward.Content = T("reward.viewRewards");
                btnAccountPageClaimReward.Content = T("reward.viewRewards");
                btnHomeRewardHub.Content = T("reward.viewRewards");
                return;
            }
            if (string.Equals(reward.BlockedReason, "character_level_required", StringComparison.OrdinalIgnoreCase))
            {
                lblDailyRewardStatus.Text = T("reward.level401Required");
                lblAccountPageRewardStatus.Text = T("reward.level401Required");
                lblHomeRewardStatusHub.Text = T("reward.level401Required");
                btnClaimDailyReward.IsEnabled = true;
                btnAccountPageClaimReward.IsEnabled = true;
                btnHomeRewardHub.IsEnabled = true;
                btnMonthlyRewardCollect.IsEnabled = false;
                btnClaimDailyReward.Content = T("reward.viewRewards");
                btnAccountPageClaimReward.Content = T("reward.viewRewards");
                btnHomeRewardHub.Content = T("reward.viewRewards");
                return;
            }
            if (reward.CanClaim)
            {
                lblDailyRewardStatus.Text = T("reward.availableToday");
                lblAccountPageRewardStatus.Text = T("reward.availableToday");
                lblHomeRewardStatusHub.Text = T("reward.availableToday");
                btnClaimDailyReward.IsEnabled = true;
                btnAccountPageClaimReward.IsEnabled = true;
                btnHomeRewardHub.IsEnabled = true;
                // Collecting also needs a character picked in the reward selector. With CanClaim
                // true but no character chosen, the status still reads available while collect
                // stays disabled.
                btnMonthlyRewardCollect.IsEnabled = GetSelectedRewardCharacter() != null;
                btnClaimDailyReward.Content = T("reward.viewRewards");
                btnAccountPageClaimReward.Content = T("reward.viewRewards");
                btnHomeRewardHub.Content = T("reward.viewRewards");
            }
            else
            {
                // This branch covers every case where CanClaim is false and no recognized reason
                // is set, including any other BlockedReason text, and shows it as claimed today.
                lblDailyRewardStatus.Text = T("reward.claimedToday");
                lblAccountPageRewardStatus.Text = T("reward.claimedToday");
                lblHomeRewardStatusHub.Text = T("reward.claimedToday");
                btnClaimDailyReward.IsEnabled = true;
                btnAccountPageClaimReward.IsEnabled = true;
                btnHomeRewardHub.IsEnabled = true;
                btnMonthlyRewardCollect.IsEnabled = false;
                btnClaimDailyReward.Content = T("reward.viewRewards");
                btnAccountPageClaimReward.Content = T("reward.viewRewards");
                btnHomeRewardHub.Content = T("reward.viewRewards");
            }
        }

        /// <summary>
        /// Applies the reward as the one-parameter form does and selects the calendar day the
        /// monthly claim is for: dayIndex when the server names one, else today.
        /// </summary>
        private void ApplyRewardStatus(LauncherReward? reward, int? dayIndex)
        {
            ApplyRewardStatus(reward);
            if (reward == null)
            {
                selectedMonthlyReward = null;
                return;
            }

            // Today is clamped to 1..30 as the calendar grid does.
            int todayDay = Math.Min(Math.Max(reward.TodayDay ?? DateTime.Now.Day, 1), 30);
            // A null dayIndex selects today. For example, with TodayDay null on the 31st,
            // DateTime.Now.Day gives 31, which clamps to 30, so day is 30 and isToday is true.
            int day = dayIndex ?? todayDay;
            bool isToday = day == todayDay;
            // Claimed and available are only ever true for today's cell. A past day never shows as
            // claimed here, whatever the server recorded for it.
            bool claimed = isToday && reward.ClaimedToday;
            bool available = isToday && reward.CanClaim && !claimed;
            // State picks the first match among claimed, available, past and future; "unavailable"
            // is reached only for today when it is neither claimed nor claimable. Example:
            // todayDay 12 and dayIndex 5 give IsPast true and State "past". CanGive always equals
            // Available.
            selectedMonthlyReward = new MonthlyRewardDayState
            {
                IsToday = isToday,
                IsPast = day < todayDay,
                IsFuture = day > todayDay,
                Claimed = claimed,
                Available = available,
                CanGive = available,
                State = claimed ? "claimed" : available ? "available" : day < todayDay ? "past" : day > todayDay ? "future" : "unavailable"
            };
        }

        /// <summary>
        /// Clears every account-bound control, cached collection and flag back to the logged-out
        /// look. It blanks all four password boxes and unbinds the character, inventory and
        /// warehouse sources. It also resets autoRewardsOpenedThisSession, so the next login starts
        /// with that flag false. It ends with UpdatePlayButtonState, which depends only on the
        /// update and launch flags, not on login.
        /// </summary>
        private void ResetLauncherAccountUi()
        {
            // Abrir no estado "não logado — overlay mandatório", independente de qual
            // aba o usuário estava quando clicou em Sair.
            gridStartupLoginOverlay.Visibility = Visibility.Visible;
            panelLauncherLogin.Visibility = Visibility.Visible;
            panelLauncherProfile.Visibility = Visibility.Collapsed;
            panelAccountPageLogin.Visibility = Visibility.Visible;
            panelAccountPageContent.Visibility = Visibility.Collapsed;
            gridMonthlyRewards.Visibility = Visibility.Collapsed;
            panelHomeLoginFields.Visibility = Visibility.Visible;
            panelHomeAccountSummary.Visibility = Visibility.Collapsed;
            txtLauncherPassword.Password = "";
            txtAccountPagePassword.Password = "";
            txtHomePassword.Password = "";
            txtStartupPassword.Password = "";
            lblLauncherResets.Text = "";
            lblLauncherResets.Visibility = Visibility.Collapsed;
            lblAccountPageResets.Text = "";
            lblAccountPageResets.Visibility = Visibility.Collapsed;
            ApplyEquipmentSlots(null);
            currentLauncherReward = null;
            currentLauncherAccount = null;
            currentAccountPageCharacters.Clear();
            currentClassChangeOptions.Clear();
            selectedAccountPageCharacterName = null;
            autoRewardsOpenedThisSession = false;
            comboMonthlyRewardCharacters.ItemsSource = null;
            comboMonthlyRewardCharacters.SelectedIndex = -1;
            // Runs after currentLauncherReward is nulled, so the monthly grid is rebuilt with
            // nothing to show.
            BuildMonthlyRewards(null);
            SetLauncherLoginStatus("Offline", false);
            SetHomeLoginStatus("Offline", false);
            SetStartupLoginStatus("Entre com sua conta para liberar o launcher.", false);
            SetAccountPageStatus("Faca login para ver personagem e trocar classe.", false);
            btnClaimDailyReward.IsEnabled = false;
            btnAccountPageClaimReward.IsEnabled = false;
            btnHomeRewardHub.IsEnabled = false;
            btnMonthlyRewardCollect.IsEnabled = false;
            btnClassChangeRequest.IsEnabled = false;
            comboAccountPageCharacters.ItemsSource = null;
            comboAccountPageCharacterPreview.ItemsSource = null;
            comboHomeCharacters.ItemsSource = null;
            comboClassChangeTarget.ItemsSource = null;
            icAccountPageInventory.ItemsSource = null;
            icAccountPageWarehouse.ItemsSource = null;
            lblAccountPageInventoryCount.Text = "";
            lblAccountPageWarehouseInfo.Text = "";
            comboInlineCharacters.ItemsSource = null;
            icInlineInventory.ItemsSource = null;
            lblInlineInventoryCount.Text = "";
            // Fresh empty lists replace the cached inventory and warehouse data rather than
            // clearing the old ones in place.
            currentInventoryCharacters = new List<InventoryVaultCharacterViewModel>();
            currentWarehouseSlots = new List<InventoryVaultSlotViewModel>();
            currentWarehouseMoney = 0;
            currentWarehouseAvailable = false;
            lblClassChangeStatus.Text = T("classChange.initialStatus");
            // The legacy label copies the new status so both class-change labels show the same
            // text.
            lblClassChangeStatusLegacy.Text = lblClassChangeStatus.Text;
            lblAccountPageCoins.Text = "Moedas: -";
            lblAccountPageWCoin.Text = "WCoin: -";
            lblAccountPageRuud.Text = "Ruud: -";
            lblAccountPageZen.Text = "Zen: -";
            lblHomeAccountName.Text = "Conta: -";
            lblHomeCharacterName.Text = "Personagem: -";
            lblHomeLevelNormal.Text = "LV -";
            lblHomeLevelMaster.Text = "ML -";
            lblHomeLevelTotal.Text = "TOTAL -";
            lblHomeZen.Text = "ZEN -";
            lblHomeRuud.Text = "RUUD -";
            lblHomeWCoin.Text = "WCOIN -";
            lblAccountPageVipName.Text = "VIP: -";
            lblAccountPageVipTime.Text = "Tempo restante: -";
            lblAccountPageVipExpires.Text = "Expira em: -";
            lblAccountPageLastLoginsStatus.Text = "Nenhum login carregado.";
            AccountLastLogins.Clear();
            UpdatePlayButtonState();
        }
        
        /// <summary>
        /// The null check lets this run before the window's controls exist. Caption priority is
        /// launching, then waiting for the update, then play. Example: updateCompleto true and
        /// isGameLaunching true give both play buttons disabled with the "starting" caption.
        /// </summary>
        private void UpdatePlayButtonState()
        {
            if (btnJogar == null)
                return;

            bool canStart = updateCompleto && !isGameLaunching;
            btnJogar.IsEnabled = canStart;
            btnHeroPlay.IsEnabled = canStart;

            if (isGameLaunching)
            {
                btnJogar.Content = T("button.starting");
                btnHeroPlay.Content = T("button.starting");
            }
            else if (!updateCompleto)
            {
                btnJogar.Content = T("button.waitUpdate");
                btnHeroPlay.Content = T("button.waitUpdate");
            }
            else
            {
                btnJogar.Content = T("button.play");
                btnHeroPlay.Content = T("button.play");
            }

            // When the update state is ready, the detail key is also stored in
            // currentUpdateDetailKey, and the download label shows the ready-detail text.
            if (updateCompleto && currentUpdateStateKey == "update.ready")
            {
                currentUpdateDetailKey = "update.readyDetail";
                labelDownloadSpeed.Text = T(currentUpdateDetailKey);
            }
        }

        /// <summary>
        /// Marks a launch as running and refreshes the play buttons so a second click cannot start
        /// another launch.
        /// </summary>
        private void BeginGameLaunch()
        {
            isGameLaunching = true;
            UpdatePlayButtonState();
        }

        /// <summary>
        /// Clears the launch flag and refreshes the buttons. Each blocked or failed launch path in
        /// btnJogar_Click calls this.
        /// </summary>
        private void CancelGameLaunch()
        {
            isGameLaunching = false;
            UpdatePlayButtonState();
        }

        /// <summary>
        /// All four status setters share one rule: online uses the "Green" brush resource and
        /// offline uses "InkMute". FindResource throws if either key is missing from the resources.
        /// </summary>
        private void SetLauncherLoginStatus(string text, bool online)
        {
            lblLauncherLoginStatus.Text = text;
            lblLauncherLoginStatus.Foreground = online
                ? (Brush)FindResource("Green")
                : (Brush)FindResource("InkMute");
        }

        private void SetHomeLoginStatus(string text, bool online)
        {
            lblHomeLoginStatus.Text = text;
            lblHomeLoginStatus.Foreground = online
                ? (Brush)FindResource("Green")
                : (Brush)FindResource("InkMute");
        }

        private void SetStartupLoginStatus(string text, bool online)
        {
            lblStartupLoginStatus.Text = text;
            lblStartupLoginStatus.Foreground = online
                ? (Brush)FindResource("Green")
                : (Brush)FindResource("InkMute");
        }

        private void SetAccountPageStatus(string text, bool online)
        {
            lblAccountPageStatus.Text = text;
            lblAccountPageStatus.Foreground = online
                ? (Brush)FindResource("Green")
                : (Brush)FindResource("InkMute");
        }

        /// <summary>
        /// Returns the five slot buttons in order, so button i shows stored slot i. A new array is
        /// built on each call.
        /// </summary>
        private Button[] GetStartupCredentialSlotButtons()
        {
            return new[]
            {
                btnStartupCredentialSlot1,
                btnStartupCredentialSlot2,
                btnStartupCredentialSlot3,
                btnStartupCredentialSlot4,
                btnStartupCredentialSlot5
            };
        }

        private void SetStartupCredentialSlotsEnabled(bool enabled)
        {
            foreach (var button in GetStartupCredentialSlotButtons())
                button.IsEnabled = enabled;
        }

        /// <summary>
        /// With no list given, the slots are reloaded from disk. A shorter list leaves the
        /// remaining buttons empty, and entries past the fifth are ignored. A slot counts as filled
        /// only when both login and password are non-blank.
        /// </summary>
        private void UpdateStartupCredentialSlotButtons(List<LauncherCredentialSlot> slots = null)
        {
            if (slots == null)
                slots = LoadStartupCredentialSlots();

            var buttons = GetStartupCredentialSlotButtons();
            for (int i = 0; i < buttons.Length; i++)
            {
                var button = buttons[i];
                var slot = i < slots.Count ? slots[i] : new LauncherCredentialSlot();
                bool filled = !string.IsNullOrWhiteSpace(slot.Login) && !string.IsNullOrWhiteSpace(slot.Password);
                // Example: slot index 1 with login "abcdefghijk" shows "SLOT 2" over
                // "abcdefghi...".
                button.Content = filled ? $"SLOT {i + 1}\n{ShortSlotLogin(slot.Login)}" : $"SLOT {i + 1}\nVAZIO";
                button.Foreground = filled ? Brushes.DeepSkyBlue : (Brush)FindResource("InkMute");
                button.BorderBrush = filled ? Brushes.DeepSkyBlue : new SolidColorBrush(Color.FromRgb(74, 58, 39));
                button.ToolTip = filled ? "Clique para entrar. Clique direito para limpar." : "Digite login e senha e clique para salvar.";
            }
        }

        /// <summary>
        /// Null becomes empty, and trimming happens before the length test, so surrounding spaces
        /// do not count. Logins longer than nine characters keep their first nine plus "...", for
        /// example 11 characters become 9 plus the ellipsis.
        /// </summary>
        private static string ShortSlotLogin(string login)
        {
            login = (login ?? "").Trim();
            if (login.Length > 9)
                return login.Substring(0, 9) + "...";
            return login;
        }

        /// <summary>
        /// Creates the TorteLix folder under local application data on each call, so callers can
        /// write to the returned path directly.
        /// </summary>
        private string GetStartupCredentialSlotsFile()
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TorteLix");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, "launcher_login_slots.json");
        }

        /// <summary>
        /// Always returns exactly five slots. A missing file, or any read or parse error, yields
        /// five empty slots; errors are logged rather than thrown.
        /// </summary>
        private List<LauncherCredentialSlot> LoadStartupCredentialSlots()
        {
            var slots = Enumerable.Range(0, 5).Select(_ => new LauncherCredentialSlot()).ToList();
            var file = GetStartupCredentialSlotsFile();
            if (!File.Exists(file))
                return slots;

            try
            {
                var encrypted = File.ReadAllText(file);
                string json;
                try
                {
                    // Decrypts with the current Windows user's DPAPI key. If the text is not valid
                    // base64 or cannot be decrypted, it is parsed as plain JSON, so an unencrypted
                    // file still loads. The next save writes the protected form.
                    var bytes = ProtectedData.Unprotect(Convert.FromBase64String(encrypted), null, DataProtectionScope.CurrentUser);
                    json = Encoding.UTF8.GetString(bytes);
                }
                catch
                {
                    json = encrypted;
                }

                // A null result becomes an empty list. Null entries keep their default empty slot,
                // and entries beyond the fifth are dropped.
                var loaded = JsonSerializer.Deserialize<List<LauncherCredentialSlot>>(json, LauncherJsonOptions) ?? new List<LauncherCredentialSlot>();
                for (int i = 0; i < 5; i++)
                {
                    if (i < loaded.Count && loaded[i] != null)
                        slots[i] = loaded[i];
                }
            }
            catch (Exception ex)
            {
                Log("LoadStartupCredentialSlots erro: " + ex.Message);
            }

            return slots;
        }

        /// <summary>
        /// Pads or trims the list to exactly five slots before writing, matching what the loader
        /// expects. Any failure, including a null list, is logged and not thrown, so the file may
        /// keep its previous content.
        /// </summary>
        private void SaveStartupCredentialSlots(List<LauncherCredentialSlot> slots)
        {
            try
            {
                var normalized = Enumerable.Range(0, 5)
                    .Select(i => i < slots.Count ? slots[i] : new LauncherCredentialSlot())
                    .ToList();

                var json = JsonSerializer.Serialize(normalized, LauncherJsonOptions);
                var bytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(json), null, DataProtectionScope.CurrentUser);
                File.WriteAllText(GetStartupCredentialSlotsFile(), Convert.ToBase64String(bytes));
            }
            catch (Exception ex)
            {
                Log("SaveStartupCredentialSlots erro: " + ex.Message);
            }
        }

        private string GetLauncherSessionFile()
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TorteLix");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, "launcher_api_session.json");
        }

        /// <summary>
        /// Without a token nothing is written, and an existing session file is left as it is.
        /// </summary>
        private void SaveLauncherSession()
        {
            if (string.IsNullOrWhiteSpace(launcherApiToken))
                return;

            var session = new LauncherSavedSession
            {
                Token = launcherApiToken,
                Account = launcherAccountLogin,
                ExpiresAt = launcherTokenExpiresAt
            };
            var plainJson = JsonSerializer.Serialize(session, LauncherJsonOptions);
            // Unlike slot saving, exceptions from serializing, protecting or writing propagate to
            // the caller.
            byte[] protectedBytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(plainJson), null, DataProtectionScope.CurrentUser);
            File.WriteAllText(GetLauncherSessionFile(), Convert.ToBase64String(protectedBytes));
        }

        /// <summary>
        /// Returns null only when the file is missing; read errors from ReadAllText propagate. If
        /// base64 decoding, decryption or parsing fails, the raw file text is parsed as plain JSON.
        /// If that also fails, the JsonException reaches the caller.
        /// </summary>
        private LauncherSavedSession LoadLauncherSession()
        {
            var file = GetLauncherSessionFile();
            if (!File.Exists(file))
                return null;

            var encryptedBase64 = File.ReadAllText(file);
            try
            {
                byte[] encryptedBytes = Convert.FromBase64String(encryptedBase64);
                byte[] plainBytes = ProtectedData.Unprotect(encryptedBytes, null, DataProtectionScope.CurrentUser);
                var plainJson = Encoding.UTF8.GetString(plainBytes);
                return JsonSerializer.Deserialize<LauncherSavedSession>(plainJson, LauncherJsonOptions);
            }
            catch
            {
                return JsonSerializer.Deserialize<LauncherSavedSession>(encryptedBase64, LauncherJsonOptions);
            }
        }

        /// <summary>
        /// A missing file is a no-op, and delete errors are swallowed so logout can continue.
        /// </summary>
        private void DeleteLauncherSession()
        {
            try
            {
                var file = GetLauncherSessionFile();
                if (File.Exists(file))
                    File.Delete(file);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Each social button opens its configured URL through AbrirNoNavegador.
        /// </summary>
        private void Discord_Click(object sender, RoutedEventArgs e) => AbrirNoNavegador(urlDiscord);
        private void Facebook_Click(object sender, RoutedEventArgs e) => AbrirNoNavegador(urlFacebook);
        private void Instagram_Click(object sender, RoutedEventArgs e) => AbrirNoNavegador(urlInstagram);
        private void Youtube_Click(object sender, RoutedEventArgs e) => AbrirNoNavegador(urlYoutube);
        private void Site_Click(object sender, RoutedEventArgs e) => AbrirNoNavegador(urlSite);

        /// <summary>
        /// Builds a launch token of the form nonce|ticks|signature. The nonce is 16 random bytes
        /// written as 32 uppercase hex characters. Ticks is the current UTC time in decimal. The
        /// signature is HMAC-SHA256 of "nonce|ticks" as 64 uppercase hex characters. The token is
        /// written to tortelix_launch.token and returned.
        /// </summary>
        private string CriarTokenTorteLixGuard()
        {
            // These UTF-8 bytes are the HMAC key. Whatever verifies the token must use the same
            // key bytes and re-sign exactly the "nonce|ticks" text.
            string secret = "LAUNCH_TOKEN_SECRET_PLACEHOLDER";

            var folder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "TorteLix");

            Directory.CreateDirectory(folder);

            string tokenFile = Path.Combine(folder, "tortelix_launch.token");

            byte[] randomBytes = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(randomBytes);

            // BitConverter.ToString yields pairs such as "0A-FF"; removing the dashes leaves plain
            // hex.
            string nonce = BitConverter.ToString(randomBytes).Replace("-", "");
            string timestamp = DateTime.UtcNow.Ticks.ToString();
            string raw = nonce + "|" + timestamp;

            string signature;
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret)))
            {
                byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(raw));
                signature = BitConverter.ToString(hash).Replace("-", "");
            }

            string fullToken = raw + "|" + signature;

            // Each launch overwrites the previous token file with the same value that is passed on
            // the client's command line.
            File.WriteAllText(tokenFile, fullToken);

            return fullToken;
        }

        /// <summary>
        /// Refuses to start until the update is complete and the client executable exists. It then
        /// shows the security window, scans off the UI thread, and on a clean result starts the
        /// client. On a dirty result or an error it cancels the launch and re-enables play.
        /// </summary>
        private void btnJogar_Click(object sender, RoutedEventArgs e)
        {
            if (!updateCompleto)
            {
                MessageBox.Show(
                    T("msg.waitUpdate"),
                    "TorteLix Launcher",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            if (!File.Exists(caminhoMain))
            {
                MessageBox.Show(
                    T("msg.clientNotFound"),
                    "TorteLix Launcher",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return;
            }

            AbrirJanelaEventosAoIniciarSeAtivo();

            SecurityLoading securityWindow = new SecurityLoading(currentLauncherLanguage);
            securityWindow.Show();

            // Startup pequeno no canto inferior direito.
            securityWindow.Left = SystemParameters.WorkArea.Right - securityWindow.Width - 20;
            securityWindow.Top = SystemParameters.WorkArea.Bottom - securityWindow.Height - 20;
            securityWindow.SetStatus(T("security.checking"), T("security.analyzing"));

            // On success this flag is not cleared here, so the play buttons stay disabled until
            // the launcher closes.
            BeginGameLaunch();
            labelAtualizacao.Text = T("security.checking");
            // The critical file list is built on the UI thread before the worker starts, so the
            // scan receives a fixed dictionary.
            var arquivosCriticos = MontarListaArquivosCriticos();

            _ = Task.Run(() =>
            {
                var scan = Methods.SecurityGuard.ScanAll(arquivosCriticos, PreLaunchEnvironmentScanEnabled);

                // WPF controls may only be touched on the thread that owns them, so the scan
                // result is handled back on the UI thread.
                Dispatcher.Invoke(() =>
                {
                    if (!scan.Clean)
                    {
                        // The log line lists a debugger marker, suspicious processes, suspicious
                        // windows, and any integrity error, separated by " | ".
                        Log("SecurityGuard bloqueou launch: " +
                            (scan.DebuggerDetected ? "[debugger] " : "") +
                            string.Join(",", scan.SuspiciousProcesses) + " | " +
                            string.Join(",", scan.SuspiciousWindows) +
                            (scan.IntegrityError != null ? " | " + scan.IntegrityError : ""));

                        if (securityWindow != null && securityWindow.IsVisible)
                            securityWindow.Close();

                        var alert = new SecurityAlert(scan, currentLauncherLanguage)
                        {
                            Owner = this
                        };
                        // The alert is modal and owned by the launcher. The launch is cancelled
                        // only after the user closes it.
                        alert.ShowDialog();

                        labelAtualizacao.Text = T("security.blockedLaunch");
                        CancelGameLaunch();
                        return;
                    }

                    try
                    {
                        securityWindow.SetStatus(T("security.clientLocated"), T("security.startingClient"));

                        // The token is created only after a clean scan, so a blocked launch leaves
                        // the previous token file unchanged.
                        string tokenGuard = CriarTokenTorteLixGuard();

                        // The token contains only hex digits, decimal digits and pipes, so quoting
                        // it keeps it a single argument.
                        var psi = new ProcessStartInfo
                        {
                            FileName = caminhoMain,
                            Arguments = $"-token=\"{tokenGuard}\""
                        };
                        // The client runs from its own folder. If GetDirectoryName returns null,
                        // for example for a root path, the launcher's base directory is used.
                        psi.WorkingDirectory = Path.GetDirectoryName(caminhoMain)
                            ?? AppDomain.CurrentDomain.BaseDirectory;
                        psi.UseShellExecute = true;

                        // Process.Start can return null when shell execution reuses a process;
                        // throwing routes that case into the catch, which cancels the launch.
                        // Disposing the Process object only releases the handle and does not stop
                        // the client.
                        using var proc = Process.Start(psi)
                            ?? throw new InvalidOperationException("Não foi possível criar o processo do cliente.");

                        Log($"btnJogar: bootstrap oficial iniciado sem injeção (PID={proc.Id}).");

                        if (securityWindow != null && securityWindow.IsVisible)
                        {
                            securityWindow.SetFinalStatus(T("security.loaded"), T("security.startingClient"));
                            // After 7 seconds the timer closes the security window and then the
                            // launcher. The timer is started only while the security window is
                            // still visible.
                            var closeTimer = new System.Windows.Threading.DispatcherTimer
                            {
                                Interval = TimeSpan.FromSeconds(7)
                            };
                            closeTimer.Tick += (s, args) =>
                            {
                                closeTimer.Stop();
                                if (securityWindow != null && securityWindow.IsVisible)
                                    securityWindow.Close();

                                Close();
                            };
                            closeTimer.Start();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure while creating the token or starting the process is shown to
                        // the user with its message, logged, and the launch is cancelled.
                        MessageBox.Show(
                            T("msg.startGameError") + "\n\n" + ex.Message,
                            "TorteLix Launcher",
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);

                        Log("btnJogar erro: " + ex.Message);
                        CancelGameLaunch();
                    }
                });
            });
        }

        /// <summary>
        /// Monta a lista de arquivos críticos para o SecurityGuard validar
        /// integridade. Usa apenas arquivos presentes no manifest do servidor.
        /// </summary>
        private Dictionary<string, string> MontarListaArquivosCriticos()
        {
            // Maps a local path to the expected hash from the server manifest. With no cached
            // manifest the result is empty, and the scan gets no files to check.
            var dict = new Dictionary<string, string>();
            if (serverFilesCache == null)
            {
                Log("MontarListaArquivosCriticos: cache vazio, pulando validacao de integridade.");
                return dict;
            }

            // Only these four names are checked. A name missing from the manifest is skipped
            // rather than reported.
            string[] criticalFiles = { "TorteLixClient.exe", "Main.exe", "Main.dll", "main.devs" };
            foreach (var nome in criticalFiles)
            {
                // Names are compared case-insensitively with backslashes turned into slashes. If
                // the manifest lists a name twice, the first entry wins.
                var srv = serverFilesCache.FirstOrDefault(f =>
                    f.Name.Replace("\\", "/").Equals(
                        nome.Replace("\\", "/"),
                        StringComparison.OrdinalIgnoreCase));

                if (srv != null)
                {
                    var localPath = GetSafeUpdateLocalPath(srv.Name);
                    dict[localPath] = srv.Hash;
                }
            }
            return dict;
        }
        private void btnMinimizar_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Toggles between maximized and normal; a minimized window goes to maximized.
        /// </summary>
        private void btnMaximizar_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = this.WindowState == WindowState.Maximized
                ? WindowState.Normal
                : WindowState.Maximized;
        }

        /// <summary>
        /// Only shrinks the window, to at most 85% of the primary screen, and never enlarges or
        /// moves it. Example: on 1920x1080 the limits are 1632x918.
        /// </summary>
        private void AjustarResolucao()
        {
            double w = SystemParameters.PrimaryScreenWidth;
            double h = SystemParameters.PrimaryScreenHeight;
            double maxWidth = w * 0.85;
            double maxHeight = h * 0.85;
            if (this.Width > maxWidth) this.Width = maxWidth;
            if (this.Height > maxHeight) this.Height = maxHeight;
        }

        /// <summary>
        /// Appends a line to launcher_main.log in the temp folder, stamped with local time in
        /// round-trip "O" format. Write errors are swallowed, so logging never throws.
        /// </summary>
        private void Log(string msg)
        {
            try
            {
                File.AppendAllText(
                    Path.Combine(Path.GetTempPath(), "launcher_main.log"),
                    $"{DateTime.Now:O} - {msg}{Environment.NewLine}");
            }
            catch
            {
            }
        }
        private void comboLauncherLanguage_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Set while SyncLauncherLanguageCombos changes selections in code, so those changes do
            // not re-enter this handler.
            if (suppressLauncherLanguageSelection)
                return;

            if (sender is System.Windows.Controls.ComboBox combo &&
                combo.SelectedItem is System.Windows.Controls.ComboBoxItem item)
            {
                // The item's Tag carries the language code. A missing tag, or a code not in both
                // the supported set and the text table, falls back to pt-BR.
                var lang = item.Tag?.ToString() ?? "pt-BR";

                if (!SupportedLauncherLanguages.Contains(lang) || !launcherTexts.ContainsKey(lang))
                    lang = "pt-BR";

                // The language is saved, applied and the news reloaded before both combos are
                // synced, so the combo the user did not touch also shows the new choice.
                currentLauncherLanguage = lang;
                SaveLauncherLanguage(lang);
                ApplyLauncherLanguage();
                CarregarNoticias();
                SyncLauncherLanguageCombos(lang);
            }
        }
        private void SyncLauncherLanguageCombos(string lang)
        {
            // The finally block clears the guard even if a selection throws, so later user changes
            // are not ignored for good.
            suppressLauncherLanguageSelection = true;
            try
            {
                SelectLauncherLanguage(comboLauncherLanguage, lang);
                SelectLauncherLanguage(comboStartupLanguage, lang);
            }
            finally
            {
                suppressLauncherLanguageSelection = false;
            }
        }

        /// <summary>
        /// Selects the first item whose Tag matches, ignoring case. With no match or a null combo,
        /// the selection is left as it is.
        /// </summary>
        private static void SelectLauncherLanguage(System.Windows.Controls.ComboBox combo, string lang)
        {
            if (combo == null)
                return;

            for (int i = 0; i < combo.Items.Count; i++)
            {
                if (combo.Items[i] is System.Windows.Controls.ComboBoxItem item &&
                    string.Equals(item.Tag?.ToString(), lang, StringComparison.OrdinalIgnoreCase))
                {
                    combo.SelectedIndex = i;
                    return;
                }
            }
        }

        private string GetLauncherLanguageFile()
        {
            var dir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "TorteLix");

            Directory.CreateDirectory(dir);
            return Path.Combine(dir, "launcher_language.txt");
        }

        /// <summary>
        /// The stored code is trimmed and accepted only if it is both supported and has texts;
        /// otherwise the current language stays. On any error it falls back to pt-BR and applies it
        /// without syncing the combos.
        /// </summary>
        private void LoadLauncherLanguage()
        {
            try
            {
                var file = GetLauncherLanguageFile();

                if (File.Exists(file))
                {
                    var lang = File.ReadAllText(file).Trim();

                    if (SupportedLauncherLanguages.Contains(lang) && launcherTexts.ContainsKey(lang))
                        currentLauncherLanguage = lang;
                }

                SyncLauncherLanguageCombos(currentLauncherLanguage);
                ApplyLauncherLanguage();
            }
            catch
            {
                currentLauncherLanguage = "pt-BR";
                ApplyLauncherLanguage();
            }
        }

        /// <summary>
        /// Write errors are ignored; the chosen language still applies for this run but is not
        /// remembered next time.
        /// </summary>
        private void SaveLauncherLanguage(string lang)
        {
            try
            {
                File.WriteAllText(GetLauncherLanguageFile(), lang);
            }
            catch
            {
            }
        }
    }
}
