/*
 * Runs the launcher's account side: the login forms, restoring a saved session, and the
 * authenticated GET and POST calls to the launcher API. It also shows the profile on the launcher,
 * account page, home and startup panels, handles the monthly reward dialog and its collect
 * request, and opens the inventory vault. Login or session restore must set launcherApiToken
 * before any profile or reward request, because AddLauncherAuthHeader reads it on every call.
 * ShowLauncherProfile then stores the character list in currentAccountPageCharacters.
 * RefreshAccountPageData binds that list to the character combos and reselects a character,
 * putting selectedAccountPageCharacterName first. Logout clears this shared state and the stored
 * session.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Web.WebView2.Core;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using SixLabors.ImageSharp.Formats.Png;

namespace CalvoTia
{
    /// <summary>
    /// Janela principal do TorteLix Launcher.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Both fields must be non-blank; the login is trimmed but the password is sent exactly as
        /// typed. On success the account page is reloaded with showMessageOnError true, so a failed
        /// reload still pops a message box.
        /// </summary>
        private async void AccountPageLogin_Click(object sender, RoutedEventArgs e)
        {
            var login = txtAccountPageLogin.Text.Trim();
            var password = txtAccountPagePassword.Password;

            if (string.IsNullOrWhiteSpace(login) || string.IsNullOrWhiteSpace(password))
            {
                SetAccountPageStatus("Informe login e senha.", false);
                return;
            }

            // The button stays disabled while the request is awaited, so a second click cannot
            // start a parallel login; the finally block turns it back on whatever the outcome.
            btnAccountPageLogin.IsEnabled = false;
            SetAccountPageStatus("Entrando...", false);
            SetLauncherLoginStatus("Entrando...", false);

            try
            {
                // IsChecked is a nullable bool, so comparing with true treats an indeterminate
                // (null) checkbox as "don't remember".
                var loginOk = await LoginLauncherAccount(login, password, chkRememberLauncherLogin.IsChecked == true);

                if (loginOk)
                {
                    await RefreshAccountPageData(true);
                }
            }
            catch (Exception ex)
            {
                // Wrong credentials never reach this block, because LoginLauncherAccount handles
                // them by returning false; only exceptions from the request or the JSON parsing
                // land here.
                Log("AccountPageLogin erro: " + ex.Message);
                SetAccountPageStatus("Falha ao conectar.", false);
                SetLauncherLoginStatus("Falha ao conectar.", false);
            }
            finally
            {
                btnAccountPageLogin.IsEnabled = true;
            }
        }

        /// <summary>
        /// Returns false after writing the invalid-login message to all four login surfaces. On
        /// success it stores the token, copies the login into every login box, syncs all remember
        /// checkboxes and clears every password box. It then loads profile and reward status, saves
        /// or deletes the session, renders the profile and unlocks the launcher.
        /// </summary>
        private async Task<bool> LoginLauncherAccount(string login, string password, bool rememberSession)
        {
            var response = await LauncherApiPost<LauncherLoginResponse>("login", new
            {
                login = login,
                password = password
            });

            // A null result (a JSON null body), Ok false and a blank token all count as rejection,
            // so a body that says Ok but carries no token is refused too.
            if (response == null || !response.Ok || string.IsNullOrWhiteSpace(response.Token))
            {
                SetLauncherLoginStatus("Login ou senha inválidos.", false);
                SetAccountPageStatus("Login ou senha inválidos.", false);
                SetHomeLoginStatus("Login invalido.", false);
                SetStartupLoginStatus("Login invalido.", false);
                return false;
            }

            // The token has to be set here, before the GET calls below, since
            // AddLauncherAuthHeader reads this field. The server's login name wins over the typed
            // one when present.
            launcherApiToken = response.Token;
            launcherAccountLogin = response.Account?.Login ?? login;
            launcherTokenExpiresAt = response.ExpiresAt;
            txtLauncherLogin.Text = login;
            txtAccountPageLogin.Text = login;
            txtHomeLogin.Text = login;
            txtStartupLogin.Text = login;
            chkRememberLauncherLogin.IsChecked = rememberSession;
            chkRememberHomeLogin.IsChecked = rememberSession;
            chkRememberStartupLogin.IsChecked = rememberSession;
            txtLauncherPassword.Password = "";
            txtAccountPagePassword.Password = "";
            txtHomePassword.Password = "";
            txtStartupPassword.Password = "";

            // The two GETs run in sequence; if either returns null, the matching field from the
            // login response is used below.
            var profile = await LauncherApiGet<LauncherProfileResponse>("profile");
            var rewardStatus = await LauncherApiGet<LauncherRewardStatusResponse>("rewards/status");

            // Runs after the token, login and expiry fields are assigned. An unchecked box removes
            // a session stored by an earlier remembered login.
            if (rememberSession)
            {
                SaveLauncherSession();
            }
            else
            {
                DeleteLauncherSession();
            }

            // Each argument falls back on its own. For example, if profile succeeded but
            // rewards/status returned null, the profile's account and characters are shown with
            // the reward from the login response.
            ShowLauncherProfile(
                profile?.Account ?? response.Account,
                profile?.Characters ?? response.Characters,
                rewardStatus?.Reward ?? response.Reward);
            SetLauncherLoginStatus("Online", true);
            SetAccountPageStatus("Online", true);
            SetHomeLoginStatus("Online", true);
            SetStartupLoginStatus("Online", true);
            // These two steps come last, after the profile and reward state have been applied, so
            // the auto-open check sees the fresh reward data.
            UnlockLauncherAfterLogin();
            TryAutoOpenRewardsAfterLogin();
            return true;
        }

        /// <summary>
        /// Only opens the monthly reward grid; the collect request itself is sent by
        /// CollectTodayReward_Click. Without a token it reports that login is needed in both status
        /// lines and in a notice.
        /// </summary>
        private async void ClaimDailyReward_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(launcherApiToken))
            {
                SetLauncherLoginStatus(T("account.loginFirst"), false);
                SetAccountPageStatus(T("account.loginFirst"), false);
                await ShowClassChangeNoticeAsync(T("reward.claimRefusedTitle"), T("account.loginFirst"));
                return;
            }

            ShowMonthlyRewards();
        }

        /// <summary>
        /// Refuses, each time with status text and a notice, when there is no token, no named
        /// character, no selected day or the day is not today. Only then does it POST rewards/claim
        /// and update the grid from the answer.
        /// </summary>
        private async void CollectTodayReward_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled at the start of the request, so a click that arrives while a
            // claim is in flight stops here.
            if (btnMonthlyCollect == null || !btnMonthlyCollect.IsEnabled)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(launcherApiToken))
            {
                SetLauncherLoginStatus(T("account.loginFirst"), false);
                SetAccountPageStatus(T("account.loginFirst"), false);
                await ShowClassChangeNoticeAsync(T("reward.claimRefusedTitle"), T("account.loginFirst"));
                return;
            }

            // Takes the first combo whose selection is a LauncherCharacter, in order: reward
            // dialog, account page, preview. A selection of another type makes the as-cast null
            // and falls through to the next combo.
            var selectedCharacter = comboMonthlyRewardCharacters.SelectedItem as LauncherCharacter
                ?? comboAccountPageCharacters.SelectedItem as LauncherCharacter
                ?? comboAccountPageCharacterPreview.SelectedItem as LauncherCharacter;

            if (selectedCharacter == null || string.IsNullOrWhiteSpace(selectedCharacter.Name))
            {
                SetLauncherLoginStatus("Selecione um personagem do usuário.", false);
                SetAccountPageStatus("Selecione um personagem do usuário.", false);
                await ShowClassChangeNoticeAsync(T("reward.claimRefusedTitle"), "Selecione um personagem do usuário.");
                return;
            }

            // Copied to a local so the entry marked claimed after the awaits is the one checked
            // here, even if selectedMonthlyReward changes meanwhile.
            var selectedReward = selectedMonthlyReward;

            if (selectedReward == null)
            {
                SetLauncherLoginStatus("Selecione um dia para receber.", false);
                SetAccountPageStatus("Selecione um dia para receber.", false);
                await ShowClassChangeNoticeAsync(T("reward.claimRefusedTitle"), "Selecione um dia para receber.");
                return;
            }

            // Messages are tested in the order Claimed, IsPast, IsFuture, then a generic one. For
            // example, a past day that was already claimed shows the claimed message, not the
            // expired one.
            if (!selectedReward.IsToday)
            {
                var message = selectedReward.Claimed
                    ? "Recompensa deste dia já resgatada."
                    : selectedReward.IsPast
                        ? "Esse dia já passou e o item não pode mais ser resgatado."
                        : selectedReward.IsFuture
                            ? "Esse dia ainda não chegou."
                            : "Esse dia já foi resgatado.";

                SetLauncherLoginStatus(message, false);
                SetAccountPageStatus(message, false);
                await ShowClassChangeNoticeAsync(T("reward.claimRefusedTitle"), message);
                return;
            }

            btnMonthlyCollect.IsEnabled = false;
            SetLauncherLoginStatus("Coletando recompensa...", false);
            SetAccountPageStatus("Coletando recompensa...", false);
            lblRewardTitle.Text = "Coletando";
            lblRewardText.Text = "Gravando a recompensa na conta do jogo.";

            try
            {
                // Only the character name is sent; the selected day is not part of the payload.
                var response = await LauncherApiPost<LauncherRewardClaimResponse>("rewards/claim", new
                {
                    character_name = selectedCharacter.Name
                });

                if (response == null || !response.Ok)
                {
                    var message = response?.Message ?? "Não foi possível coletar a recompensa agora.";
                    SetLauncherLoginStatus(message, false);
                    SetAccountPageStatus(message, false);
                    await ShowClassChangeNoticeAsync(T("reward.claimRefusedTitle"), message);

                    // After a refusal the status is reloaded so the grid matches the server. If
                    // that call returns null, the reward inside the refusal response is used; an
                    // exception here goes to the catch below.
                    var rewardStatus = await LauncherApiGet<LauncherRewardStatusResponse>("rewards/status");
                    ApplyRewardStatus(rewardStatus?.Reward ?? response?.Reward, response?.DayIndex);
                    return;
                }

                var item = response.Item;
                // Blank or missing names become the placeholder; the null-forgiving operators only
                // satisfy the compiler, since the IsNullOrWhiteSpace test already ruled out null.
                var itemName = string.IsNullOrWhiteSpace(item?.Name) ? "Item Free Game" : item!.Name!;
                var itemImage = item?.ImageUrl;

                // The local entry is marked claimed and tied to the character and item straight
                // away, so the grid reflects it even when the response has no Reward block.
                selectedReward.Claimed = true;
                selectedReward.Available = false;
                selectedReward.State = "claimed";
                selectedReward.CanGive = false;
                selectedReward.CharacterName = selectedCharacter.Name;
                selectedReward.ItemName = itemName;
                selectedReward.ItemImageUrl = itemImage;

                // A full reward state from the server rebuilds the display; without it only the
                // title and text are switched to the collected wording.
                if (response.Reward != null)
                {
                    ApplyRewardStatus(response.Reward, response.DayIndex);
                }
                else
                {
                    lblRewardTitle.Text = "Coletada";
                    lblRewardText.Text = "Recompensa registrada. Sera entregue na proxima entrada do personagem.";
                }

                SetLauncherLoginStatus(string.IsNullOrWhiteSpace(response.Message) ? "Recompensa coletada com sucesso!" : response.Message!, true);
                SetAccountPageStatus(string.IsNullOrWhiteSpace(response.Message) ? "Recompensa coletada com sucesso!" : response.Message!, true);
                // The notice is awaited before the quiet refresh (no message box on error) reloads
                // the account data.
                await ShowMonthlyRewardGrantedNoticeAsync(selectedCharacter.Name, itemName, itemImage, 1, null);
                await RefreshAccountPageData(false);
            }
            catch (Exception ex)
            {
                // Logs the whole exception, stack trace included, not only its message as the
                // other handlers do.
                Log("ClaimDailyReward erro: " + ex);
                SetLauncherLoginStatus("Falha ao conectar ao servidor de recompensas.", false);
                SetAccountPageStatus("Falha ao conectar ao servidor de recompensas.", false);
                await ShowClassChangeNoticeAsync(T("reward.claimRefusedTitle"), "Falha ao conectar ao servidor de recompensas.");
            }
            finally
            {
                // Success and server refusal both return inside the try, so this runs for them
                // too; the earlier guard returns happen before the button was disabled.
                btnMonthlyCollect.IsEnabled = true;
            }
        }

        private void CloseMonthlyRewards_Click(object sender, RoutedEventArgs e)
        {
            gridMonthlyRewards.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The character selection is synced first so the grid opens on the right character; the
        /// grid is rebuilt from currentLauncherReward on every open.
        /// </summary>
        private void ShowMonthlyRewards()
        {
            SyncMonthlyRewardCharacterSelection();
            BuildMonthlyRewards(currentLauncherReward);
            gridMonthlyRewards.Visibility = Visibility.Visible;
        }

        private void UnlockLauncherAfterLogin()
        {
            gridStartupLoginOverlay.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Auto-opens only when a reward exists, can be claimed, was not claimed today, is not
        /// blocked for VIP and VIP is active. For example, CanClaim true, ClaimedToday false and
        /// BlockedReason "VIP_REQUIRED" gives false, because the comparison ignores case.
        /// </summary>
        private bool ShouldAutoOpenRewards(LauncherReward? reward)
        {
            if (reward == null)
            {
                return false;
            }

            if (!reward.CanClaim || reward.ClaimedToday)
            {
                return false;
            }

            if (string.Equals(reward.BlockedReason, "vip_required", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return reward.VipActive;
        }

        /// <summary>
        /// The session flag is set before dispatching, so a second login or restore cannot queue
        /// another open. Background priority delays the open until pending higher-priority work is
        /// done. The rule is checked again inside because the reward may change before the callback
        /// runs, for example after a logout.
        /// </summary>
        private void TryAutoOpenRewardsAfterLogin()
        {
            if (autoRewardsOpenedThisSession)
            {
                return;
            }

            if (!ShouldAutoOpenRewards(currentLauncherReward))
            {
                return;
            }

            autoRewardsOpenedThisSession = true;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (ShouldAutoOpenRewards(currentLauncherReward))
                {
                    ShowMonthlyRewards();
                }
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Clears the token, login, expiry, reward and character state, the stored session and the
        /// account UI, then returns to home. Resetting the auto-open flag lets the next login open
        /// the rewards again.
        /// </summary>
        private void LauncherLogout_Click(object sender, RoutedEventArgs e)
        {
            launcherApiToken = null;
            launcherAccountLogin = null;
            // MinValue marks the token as expired for any check that compares the expiry with the
            // current time.
            launcherTokenExpiresAt = DateTimeOffset.MinValue;
            currentLauncherReward = null;
            currentAccountPageCharacters.Clear();
            selectedAccountPageCharacterName = null;
            autoRewardsOpenedThisSession = false;
            DeleteLauncherSession();
            ResetLauncherAccountUi();
            RenderWatchedAccounts();
            ShowLauncherHome();
        }

        private async void RefreshAccountPage_Click(object sender, RoutedEventArgs e)
        {
            await RefreshAccountPageData(true);
        }

        /// <summary>
        /// This wrapper shows the page with the data already loaded; the home panel handler below
        /// asks for a refresh as well.
        /// </summary>
        private async void ShowAccountPage()
        {
            await OpenAccountPageAsync(false);
        }

        private async void OpenHomeAccountPanel_Click(object sender, RoutedEventArgs e)
        {
            await OpenAccountPageAsync(true);
        }

        /// <summary>
        /// Hides the other content views before showing the account grid. Without a token it shows
        /// only the login panel; with refreshData false the last loaded data stays as it is.
        /// </summary>
        private async Task OpenAccountPageAsync(bool refreshData)
        {
            gridWeb.Visibility = Visibility.Collapsed;
            gridHome.Visibility = Visibility.Collapsed;
            panelInlineInventoryVault.Visibility = Visibility.Collapsed;
            gridWatchAccounts.Visibility = Visibility.Collapsed;
            gridAccount.Visibility = Visibility.Visible;

            if (string.IsNullOrWhiteSpace(launcherApiToken))
            {
                panelAccountPageLogin.Visibility = Visibility.Visible;
                panelAccountPageContent.Visibility = Visibility.Collapsed;
                SetAccountPageStatus("Faca login para ver personagem e trocar classe.", false);
                return;
            }

            panelAccountPageLogin.Visibility = Visibility.Collapsed;
            panelAccountPageContent.Visibility = Visibility.Visible;

            if (refreshData)
            {
                await RefreshAccountPageData(false);
            }
        }

        private void ShowLauncherHome()
        {
            gridWeb.Visibility = Visibility.Collapsed;
            gridAccount.Visibility = Visibility.Collapsed;
            gridWatchAccounts.Visibility = Visibility.Collapsed;
            panelInlineInventoryVault.Visibility = Visibility.Collapsed;
            gridHome.Visibility = Visibility.Visible;
            gridHome.ScrollToTop();
        }

        /// <summary>
        /// Without a token it only shows the account page with its login panel. Otherwise it
        /// reloads the data first, so the modal window is built from fresh inventory and warehouse
        /// fields. ShowDialog blocks until the window closes. If the reload fails, the window still
        /// opens with whatever those fields held before.
        /// </summary>
        private async void OpenInventoryVault_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(launcherApiToken))
            {
                SetLauncherLoginStatus("Faca login primeiro.", false);
                await OpenAccountPageAsync(false);
                return;
            }

            await OpenAccountPageAsync(false);
            await RefreshAccountPageData(true);

            var window = new InventoryVaultWindow(
                launcherAccountLogin ?? "-",
                currentInventoryCharacters,
                currentWarehouseSlots,
                currentWarehouseMoney,
                currentWarehouseAvailable)
            {
                Owner = this
            };
            window.ShowDialog();
        }

        /// <summary>
        /// Atualiza conta, personagens e opcoes da troca de classe.
        /// </summary>
        private async Task RefreshAccountPageData(bool showMessageOnError)
        {
            // Same token guard as OpenAccountPageAsync, so calls made after logout only show the
            // login panel.
            if (string.IsNullOrWhiteSpace(launcherApiToken))
            {
                panelAccountPageLogin.Visibility = Visibility.Visible;
                panelAccountPageContent.Visibility = Visibility.Collapsed;
                SetAccountPageStatus("Faca login para ver personagem e trocar classe.", false);
                return;
            }

            // Both buttons stay disabled until the finally block, because each of them starts
            // another refresh.
            btnAccountRefresh.IsEnabled = false;
            btnOpenInventoryVault.IsEnabled = false;
            SetAccountPageStatus("Atualizando dados da conta...", false);

            try
            {
                var profile = await LauncherApiGet<LauncherProfileResponse>("profile");
                var rewardStatus = await LauncherApiGet<LauncherRewardStatusResponse>("rewards/status");

                // The profile is rendered only when Ok; otherwise currentAccountPageCharacters
                // keeps the previous list, which is rebound below.
                if (profile != null && profile.Ok)
                {
                    ShowLauncherProfile(profile.Account, profile.Characters, rewardStatus?.Reward);
                }

                // Preference order: the name last chosen by the user, then the preview combo, then
                // the class-change combo, then the highest-level character. This is read before
                // the ItemsSource assignments below, which can clear the combos' selections.
                var preferredCharacter = selectedAccountPageCharacterName
                    ?? (comboAccountPageCharacterPreview.SelectedItem as LauncherCharacter)?.Name
                    ?? (comboAccountPageCharacters.SelectedItem as LauncherCharacter)?.Name
                    ?? SelectMainCharacter(profile?.Characters)?.Name;

                // The same list instance backs all three combos, and they get the same index, so
                // they always show the same character.
                var characters = currentAccountPageCharacters;
                comboAccountPageCharacterPreview.ItemsSource = characters;
                comboAccountPageCharacters.ItemsSource = characters;
                comboMonthlyRewardCharacters.ItemsSource = characters;

                if (characters.Count > 0)
                {
                    var selectedIndex = FindCharacterIndex(characters, preferredCharacter);
                    comboAccountPageCharacterPreview.SelectedIndex = selectedIndex;
                    comboAccountPageCharacters.SelectedIndex = selectedIndex;
                    comboMonthlyRewardCharacters.SelectedIndex = selectedIndex;

                    // Only the preview combo's selection is applied to the details panel; the
                    // other two just mirror its index.
                    var selectedCharacter = comboAccountPageCharacterPreview.SelectedItem as LauncherCharacter;

                    if (selectedCharacter != null)
                    {
                        ApplyAccountPageSelectedCharacter(selectedCharacter);
                    }
                }
                else
                {
                    // With no characters the details panel is cleared and class change is
                    // disabled.
                    ApplyAccountPageCharacterDetails(null);
                    lblClassChangeStatus.Text = "Nenhum personagem encontrado.";
                    btnClassChangeRequest.IsEnabled = false;
                }

                lblAccountPageAccount.Text = "Conta: " + (launcherAccountLogin ?? profile?.Account?.Login ?? "-");
                panelInlineInventoryVault.Visibility = Visibility.Collapsed;
                panelAccountPageLogin.Visibility = Visibility.Collapsed;
                panelAccountPageContent.Visibility = Visibility.Visible;

                // Inventory data loads before class-change options. An exception from either one
                // lands in the catch, so the status shows the failure even though the profile was
                // already drawn.
                await RefreshInventoryVaultData();
                await RefreshClassChangeOptions();
                SetAccountPageStatus("Dados atualizados.", true);
            }
            catch (Exception ex)
            {
                Log("RefreshAccountPageData erro: " + ex.Message);
                SetAccountPageStatus("Não foi possível carregar os dados da conta agora.", false);

                // The login, manual refresh and vault paths pass true; automatic refreshes such as
                // the one after a reward collect pass false.
                if (showMessageOnError)
                {
                    MessageBox.Show(
                        "Não foi possível carregar os dados da conta agora.",
                        "TorteLix Launcher",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
            }
            finally
            {
                btnOpenInventoryVault.IsEnabled = true;
                btnAccountRefresh.IsEnabled = true;
            }
        }

        /// <summary>
        /// An empty slot is one flagged Empty or without a corrected item id, and it gets no
        /// images. Positions lie on an 8-column grid; with cell size C, position 11 gives left 11 %
        /// 8 × C = 3C and top 11 / 8 × C = 1C (integer division). Negative positions are clamped to
        /// 0 for placement, while the label shows the raw value. Icons are the item's cell span
        /// minus 4, but at least 20.
        /// </summary>
        private InventoryVaultSlotViewModel ToInventoryVaultSlot(LauncherEquipmentSlot slot, string prefix)
        {
            var correctedId = GetCorrectedItemId(slot);
            var isEmpty = slot.Empty || correctedId == null;
            var name = GetCorrectedItemDisplayName(slot);
            var size = GetItemGridSize(correctedId);
            var position = Math.Max(0, slot.Position);
            var imageUrl = isEmpty ? null : GetItemImageUrl(slot);
            var fallbackImageUrl = isEmpty ? null : GetFallbackItemImageUrl(slot);

            return new InventoryVaultSlotViewModel
            {
                Slot = slot.Slot,
                IsEmpty = isEmpty,
                SlotLabel = $"{prefix} {slot.Position}",
                DisplayName = isEmpty ? "VAZIO" : ShortenItemName(name),
                Tooltip = isEmpty
                    ? $"Slot {slot.Slot}: vazio"
                    : $"Slot {slot.Slot}\n{name}\nSecao: {correctedId?.Section}  Indice: {correctedId?.Index}\nHex: {slot.Hex}",
                IconSource = CreateItemBitmap(imageUrl, fallbackImageUrl),
                FallbackIconSource = fallbackImageUrl,
                Foreground = isEmpty ? (Brush)FindResource("InkDim") : (Brush)FindResource("Amber"),
                BorderBrush = isEmpty ? (Brush)FindResource("Line") : (Brush)FindResource("LineStrong"),
                CanvasLeft = position % 8 * InventoryGridCellSize,
                CanvasTop = position / 8 * InventoryGridCellSize,
                CanvasWidth = size.Width * InventoryGridCellSize,
                CanvasHeight = size.Height * InventoryGridCellSize,
                IconWidth = Math.Max(20d, size.Width * InventoryGridCellSize - 4d),
                IconHeight = Math.Max(20d, size.Height * InventoryGridCellSize - 4d)
            };
        }

        /// <summary>
        /// Shows only the occupied slots of the chosen character in the inline view; the count
        /// label gives the filtered number, not the total slot count.
        /// </summary>
        private void InlineCharacter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboInlineCharacters.SelectedItem is not InventoryVaultCharacterViewModel character)
            {
                return;
            }

            var visibleSlots = character.Slots
                .Where(s => !s.IsEmpty)
                .ToList();

            icInlineInventory.ItemsSource = visibleSlots;
            lblInlineInventoryCount.Text = $"Itens exibidos: {visibleSlots.Count}";
        }

        /// <summary>
        /// Shared by combos that hold either LauncherCharacter or InventoryVaultCharacterViewModel;
        /// the item's type picks the overload. A null selection, such as after an ItemsSource
        /// reset, matches neither branch and does nothing.
        /// </summary>
        private void AccountPageCharacter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox { SelectedItem: LauncherCharacter selectedCharacter })
            {
                ApplyAccountPageSelectedCharacter(selectedCharacter);
                return;
            }

            if (sender is ComboBox { SelectedItem: InventoryVaultCharacterViewModel selectedInventoryCharacter })
            {
                ApplyAccountPageSelectedCharacter(selectedInventoryCharacter);
            }
        }

        /// <summary>
        /// Storing the name makes it the first preference when RefreshAccountPageData reselects a
        /// character.
        /// </summary>
        private void ApplyAccountPageSelectedCharacter(LauncherCharacter character)
        {
            selectedAccountPageCharacterName = character.Name;
            ApplyAccountPageCharacterDetails(character);
            UpdateClassChangeUiState();
        }

        /// <summary>
        /// The inventory view model carries only a name and slots, so the full character is looked
        /// up by name, and a shell built from the name is used when it is not in the list.
        /// </summary>
        private void ApplyAccountPageSelectedCharacter(InventoryVaultCharacterViewModel character)
        {
            selectedAccountPageCharacterName = character.Name;
            var visibleSlots = character.Slots
                .Where(s => !s.IsEmpty)
                .ToList();

            icAccountPageInventory.ItemsSource = visibleSlots;
            ApplyInventoryCanvasSize(icAccountPageInventory, visibleSlots);
            lblAccountPageInventoryCount.Text = $"Itens exibidos: {visibleSlots.Count}";
            ApplyAccountPageCharacterDetails(FindAccountPageCharacter(character.Name) ?? CreateAccountPageCharacterShell(character.Name));
            UpdateClassChangeUiState();
        }

        /// <summary>
        /// The width is fixed at 256. The height is the lowest slot bottom, with each slot counted
        /// as at least one cell tall, and never less than 256. For example, a slot at top 288 with
        /// height 64 needs 352. The 128 used for an empty list is raised to 256 by the Math.Max
        /// call.
        /// </summary>
        private static void ApplyInventoryCanvasSize(ItemsControl control, IReadOnlyList<InventoryVaultSlotViewModel> slots)
        {
            control.Width = 256d;
            var requiredHeight = slots.Count == 0
                ? 128d
                : slots.Max(s => s.CanvasTop + Math.Max(InventoryGridCellSize, s.CanvasHeight));
            control.Height = Math.Max(256d, requiredHeight);
        }

        private void HideInlineInventoryVault_Click(object sender, RoutedEventArgs e)
        {
            panelInlineInventoryVault.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A missing session, a blank token or an expiry at or before now discards the stored
        /// session without calling the API. Otherwise the token is restored and the profile call
        /// decides whether it is still accepted.
        /// </summary>
        private async Task TryRestoreLauncherSession()
        {
            try
            {
                var session = LoadLauncherSession();

                if (session == null || string.IsNullOrWhiteSpace(session.Token) || session.ExpiresAt <= DateTimeOffset.Now)
                {
                    DeleteLauncherSession();
                    return;
                }

                launcherApiToken = session.Token;
                launcherAccountLogin = session.Account;
                launcherTokenExpiresAt = session.ExpiresAt;
                // A stored session exists only when remember was chosen, so every remember box is
                // ticked; only the startup login box gets the account name.
                chkRememberLauncherLogin.IsChecked = true;
                chkRememberHomeLogin.IsChecked = true;
                chkRememberStartupLogin.IsChecked = true;
                txtStartupLogin.Text = session.Account ?? "";
                SetLauncherLoginStatus("Restaurando...", false);
                SetStartupLoginStatus("Restaurando...", false);

                var profile = await LauncherApiGet<LauncherProfileResponse>("profile");
                var rewardStatus = await LauncherApiGet<LauncherRewardStatusResponse>("rewards/status");

                // A failed profile call is taken as a rejected token. The session file is removed,
                // the token fields set above are cleared and the UI reset.
                if (profile == null || !profile.Ok)
                {
                    launcherApiToken = null;
                    launcherAccountLogin = null;
                    DeleteLauncherSession();
                    ResetLauncherAccountUi();
                    return;
                }

                ShowLauncherProfile(profile.Account, profile.Characters, rewardStatus?.Reward);
                SetLauncherLoginStatus("Online", true);
                SetAccountPageStatus("Online", true);
                SetHomeLoginStatus("Online", true);
                SetStartupLoginStatus("Online", true);
                UnlockLauncherAfterLogin();
                TryAutoOpenRewardsAfterLogin();
            }
            catch (Exception ex)
            {
                Log("TryRestoreLauncherSession erro: " + ex.Message);
                launcherApiToken = null;
                launcherAccountLogin = null;
                ResetLauncherAccountUi();
            }
        }

        /// <summary>
        /// Builds the URL as base + "/" + path, so "profile" becomes base + "/profile". The body is
        /// deserialized whatever the HTTP status, and callers detect failure through the parsed Ok
        /// field. A body that is not JSON, empty included, makes Deserialize throw a JsonException
        /// back to the caller.
        /// </summary>
        private async Task<T?> LauncherApiGet<T>(string path)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, launcherApiBaseUrl + "/" + path);
            AddLauncherAuthHeader(request);

            using var response = await UpdateHttpClient.SendAsync(request);
            var raw = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<T>(raw, LauncherJsonOptions);
        }

        /// <summary>
        /// Serializes the payload with the same options used to read the answers. The response is
        /// handled exactly as in LauncherApiGet, status code ignored.
        /// </summary>
        private async Task<T?> LauncherApiPost<T>(string path, object payload)
        {
            var json = JsonSerializer.Serialize(payload, LauncherJsonOptions);
            using var request = new HttpRequestMessage(HttpMethod.Post, launcherApiBaseUrl + "/" + path)
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            };

            AddLauncherAuthHeader(request);

            using var response = await UpdateHttpClient.SendAsync(request);
            var raw = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<T>(raw, LauncherJsonOptions);
        }

        /// <summary>
        /// No header is added without a token, so the login request goes out anonymous unless a
        /// token is still set. TryAddWithoutValidation skips header value parsing.
        /// </summary>
        private void AddLauncherAuthHeader(HttpRequestMessage request)
        {
            if (!string.IsNullOrWhiteSpace(launcherApiToken))
            {
                request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + launcherApiToken);
            }
        }

        /// <summary>
        /// A null character list becomes an empty one, so later code can count and bind it without
        /// null checks. The login panels switch to profile view, and the home summary, main
        /// character, reward state, play button and watched accounts are updated from this data.
        /// </summary>
        private void ShowLauncherProfile(LauncherAccount? account, List<LauncherCharacter>? characters, LauncherReward? reward)
        {
            currentLauncherAccount = account;
            currentAccountPageCharacters = characters ?? new List<LauncherCharacter>();

            panelLauncherLogin.Visibility = Visibility.Collapsed;
            panelLauncherProfile.Visibility = Visibility.Visible;
            panelAccountPageLogin.Visibility = Visibility.Collapsed;
            panelAccountPageContent.Visibility = Visibility.Visible;

            var accountName = account?.Login ?? launcherAccountLogin ?? "-";
            // When both the account and the stored login are null this stores the string "-", so
            // later ?? fallbacks on launcherAccountLogin see a non-null value.
            launcherAccountLogin = accountName;
            lblLauncherAccount.Text = T("account.account") + ": " + accountName;
            lblAccountPageAccount.Text = T("account.account") + ": " + accountName;
            ApplyAccountDetails(account);
            ApplyHomeAccountSummary(account, currentAccountPageCharacters, selectedAccountPageCharacterName);

            // The main character, the highest total level with master level as tie-breaker, fills
            // the launcher panel and the account page details.
            var mainCharacter = SelectMainCharacter(currentAccountPageCharacters);
            if (mainCharacter == null)
            {
                lblLauncherCharacter.Text = T("account.noCharacter");
                lblLauncherClass.Text = T("account.createCharacter");
                lblLauncherLevel.Text = "LV Normal -  Master -";
                lblLauncherResets.Text = "";
                lblLauncherResets.Visibility = Visibility.Collapsed;
                ApplyAccountPageCharacterDetails(null);
            }
            else
            {
                var levelText = FormatCharacterLevel(mainCharacter);
                lblLauncherCharacter.Text = mainCharacter.Name;
                lblLauncherClass.Text = T("account.class") + ": " + mainCharacter.ClassName;
                lblLauncherLevel.Text = levelText;
                lblLauncherResets.Text = "";
                lblLauncherResets.Visibility = Visibility.Collapsed;
                ApplyAccountPageCharacterDetails(mainCharacter);
            }

            ApplyRewardStatus(reward, null);
            UpdatePlayButtonState();
            RefreshWatchedAccountsAsync(false);
        }

        /// <summary>
        /// The preferred name is tried first, then the main character. The combo is shown only when
        /// there is more than one character, and a null list is treated as empty.
        /// </summary>
        private void ApplyHomeAccountSummary(LauncherAccount? account, List<LauncherCharacter> characters, string? preferredCharacterName = null)
        {
            var accountCharacters = characters ?? new List<LauncherCharacter>();
            var selectedCharacter = FindAccountPageCharacter(preferredCharacterName)
                ?? SelectMainCharacter(accountCharacters);

            var loginName = account?.Login ?? launcherAccountLogin ?? "-";

            panelHomeLoginFields.Visibility = Visibility.Collapsed;
            panelHomeAccountSummary.Visibility = Visibility.Visible;
            lblHomeAccountName.Text = T("account.account") + ": " + SafeText(loginName, "-");

            // The flag wraps the programmatic ItemsSource and SelectedIndex changes so
            // HomeCharacter_SelectionChanged ignores them. Without it, each rebuild would start a
            // refresh that rebuilds the summary again.
            suppressHomeCharacterSelection = true;
            comboHomeCharacters.ItemsSource = accountCharacters;
            comboHomeCharacters.Visibility = accountCharacters.Count > 1 ? Visibility.Visible : Visibility.Collapsed;

            if (selectedCharacter != null && accountCharacters.Count > 0)
            {
                comboHomeCharacters.SelectedIndex = FindCharacterIndex(accountCharacters, selectedCharacter.Name);
            }
            else
            {
                comboHomeCharacters.SelectedIndex = -1;
            }

            suppressHomeCharacterSelection = false;

            if (selectedCharacter == null)
            {
                lblHomeCharacterName.Text = T("account.noCharacter");
                lblHomeLevelNormal.Text = "LV -";
                lblHomeLevelMaster.Text = "ML -";
                lblHomeLevelTotal.Text = "TOTAL -";
                return;
            }

            // The large label shows the class name, falling back to the localized word for class;
            // only the total level is shown, the master and total lines are cleared.
            lblHomeCharacterName.Text = SafeText(selectedCharacter.ClassName, T("account.class"));
            lblHomeLevelNormal.Text = $"LV - {GetCharacterTotalLevel(selectedCharacter)}";
            lblHomeLevelMaster.Text = "";
            lblHomeLevelTotal.Text = "";
        }

        /// <summary>
        /// Only user selections get past the flag. The chosen name is stored so the following
        /// refresh reselects it first. That refresh calls back into ApplyHomeAccountSummary with
        /// suppression on, so it does not loop.
        /// </summary>
        private async void HomeCharacter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (suppressHomeCharacterSelection)
            {
                return;
            }

            if (comboHomeCharacters.SelectedItem is not LauncherCharacter selectedCharacter)
            {
                return;
            }

            selectedAccountPageCharacterName = selectedCharacter.Name;
            ApplyHomeAccountSummary(currentLauncherAccount, currentAccountPageCharacters, selectedCharacter.Name);

            if (!string.IsNullOrWhiteSpace(launcherApiToken))
            {
                await RefreshAccountPageData(false);
            }
        }

        /// <summary>
        /// An empty list returns null through FirstOrDefault. For example, A (total 400, master 10)
        /// and B (total 400, master 50) gives B. LINQ ordering is stable, so a full tie keeps list
        /// order.
        /// </summary>
        private static LauncherCharacter? SelectMainCharacter(List<LauncherCharacter>? characters)
        {
            if (characters == null)
            {
                return null;
            }

            return characters
                .OrderByDescending(GetCharacterTotalLevel)
                .ThenByDescending(c => c.MasterLevel)
                .FirstOrDefault();
        }

        /// <summary>
        /// The name match ignores case. A blank name or no match returns 0, so callers fall back to
        /// the first entry; with an empty list that 0 is not a valid index.
        /// </summary>
        private static int FindInventoryCharacterIndex(IReadOnlyList<InventoryVaultCharacterViewModel> characters, string? characterName)
        {
            if (!string.IsNullOrWhiteSpace(characterName))
            {
                for (var i = 0; i < characters.Count; i++)
                {
                    if (string.Equals(characters[i].Name, characterName, StringComparison.OrdinalIgnoreCase))
                    {
                        return i;
                    }
                }
            }

            return 0;
        }
    }
}
