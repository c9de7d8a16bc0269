/*
 * Fills the main window's account page from launcher API data and handles the class-change flow.
 * Character choice runs through a fallback chain over the page's combo boxes and the shared
 * `currentAccountPageCharacters` list. Class-change options are fetched, given the response's
 * price, currency and warning, and mirrored into paired main and legacy controls. A request goes
 * through a confirmation overlay whose outcome is delivered through the shared
 * `classChangeDialogSource` task. Other helpers turn balances, VIP state, recent logins and twelve
 * fixed equipment slots into labels and view models, including a pipe-joined chain of item image
 * URLs.
 */
using Microsoft.Web.WebView2.Core;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using WpfFileDialog = Microsoft.Win32.OpenFileDialog;
using WindowsPoint = System.Windows.Point;
using WindowsSize = System.Windows.Size;
using Color = System.Windows.Media.Color;

namespace CalvoTia
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Does a linear, case-insensitive exact search with no trimming, and returns 0 for a blank
        /// name or no match so the caller selects the first item. For example, ["Alpha", "Beta"]
        /// with "beta" gives 1, and with "Gamma" gives 0. With an empty list it still returns 0,
        /// which is why SyncMonthlyRewardCharacterSelection checks Count first.
        /// </summary>
        private static int FindCharacterIndex(IReadOnlyList<LauncherCharacter> characters, string characterName)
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

        /// <summary>
        /// Resolves the character in priority order: the preview combo, then the characters combo,
        /// then a trimmed lookup of the stored name, then SelectMainCharacter over the current
        /// list. Callers in this class still test the result for null.
        /// </summary>
        private LauncherCharacter GetSelectedAccountPageCharacter()
        {
            if (comboAccountPageCharacterPreview.SelectedItem is LauncherCharacter character)
            {
                return character;
            }
            if (comboAccountPageCharacters.SelectedItem is LauncherCharacter selectedCharacter)
            {
                return selectedCharacter;
            }
            return FindAccountPageCharacter(selectedAccountPageCharacterName) ?? SelectMainCharacter(currentAccountPageCharacters);
        }

        /// <summary>
        /// The reward combo's own selection wins; with nothing selected there, reward actions fall
        /// back to the account page's character chain.
        /// </summary>
        private LauncherCharacter GetSelectedRewardCharacter()
        {
            if (comboMonthlyRewardCharacters.SelectedItem is LauncherCharacter rewardCharacter)
            {
                return rewardCharacter;
            }
            return GetSelectedAccountPageCharacter();
        }

        /// <summary>
        /// Binds the reward combo to the same list instance the account page uses, so both show the
        /// same characters.
        /// </summary>
        private void SyncMonthlyRewardCharacterSelection()
        {
            comboMonthlyRewardCharacters.ItemsSource = currentAccountPageCharacters;
            if (currentAccountPageCharacters.Count == 0)
            {
                // Index -1 clears the selection of an empty list, so GetSelectedRewardCharacter
                // then falls through to the account page chain.
                comboMonthlyRewardCharacters.SelectedIndex = -1;
                return;
            }
            // Matches by stored name, and an unknown or blank name selects the first character.
            comboMonthlyRewardCharacters.SelectedIndex = FindCharacterIndex(currentAccountPageCharacters, selectedAccountPageCharacterName);
        }

        private async Task RefreshClassChangeOptions()
        {
            // Resets the list, both combos and both buttons before the await, so stale options
            // can't be requested while loading or after a failure.
            currentClassChangeOptions = new List<LauncherClassChangeOption>();
            comboClassChangeTarget.ItemsSource = null;
            comboClassChangeTargetLegacy.ItemsSource = null;
            btnClassChangeRequest.IsEnabled = false;
            btnClassChangeRequestLegacy.IsEnabled = false;
            lblClassChangeStatus.Text = T("classChange.loading");
            lblClassChangeStatusLegacy.Text = lblClassChangeStatus.Text;
            try
            {
                var response = await LauncherApiGet<LauncherClassChangeOptionsResponse>("class-change/options");
                if (response?.Ok != true)
                {
                    // Both labels show the error and the buttons stay disabled from the reset
                    // above.
                    lblClassChangeStatus.Text = response?.Error ?? T("classChange.apiDisabled");
                    lblClassChangeStatusLegacy.Text = lblClassChangeStatus.Text;
                    return;
                }
                // A blank currency becomes "WCoin", and a blank warning becomes the localized
                // default text.
                var currency = string.IsNullOrWhiteSpace(response.Currency) ? "WCoin" : response.Currency;
                var warning = string.IsNullOrWhiteSpace(response.Warning) ? T("classChange.controlJWarning") : response.Warning;
                // Keeps only enabled classes, and a null list becomes empty. Price, currency and
                // warning arrive once per response and are copied onto every option, because
                // ShowClassChangeConfirmAsync reads them from the selected option alone.
                currentClassChangeOptions = (response.Classes ?? new List<LauncherClassChangeOption>()).Where(c => c.Enabled).ToList();
                foreach (var option in currentClassChangeOptions)
                {
                    option.Price = response.Price;
                    option.Currency = currency;
                    option.Warning = warning;
                }
                comboClassChangeTarget.ItemsSource = currentClassChangeOptions;
                comboClassChangeTargetLegacy.ItemsSource = currentClassChangeOptions;
                // Preselects the first option in both combos so UpdateClassChangeUiState can
                // enable the buttons right away; an empty list leaves no selection and the buttons
                // stay off.
                if (currentClassChangeOptions.Count > 0)
                {
                    comboClassChangeTarget.SelectedIndex = 0;
                    comboClassChangeTargetLegacy.SelectedIndex = 0;
                }
                // A non-null but missing price still counts as available here, so it shows as 0.
                lblClassChangeStatus.Text = currentClassChangeOptions.Count > 0
                    ? string.Format(T("classChange.priceInfo"), FormatOptionalAmount(response.Price, true), currency)
                    : T("classChange.noClasses");
                lblClassChangeStatusLegacy.Text = lblClassChangeStatus.Text;
                // Recomputes the buttons from the token, the character and the freshly bound
                // selections.
                UpdateClassChangeUiState();
            }
            catch (Exception ex)
            {
                Log("RefreshClassChangeOptions erro: " + ex.Message);
                lblClassChangeStatus.Text = T("classChange.apiDisabled");
                lblClassChangeStatusLegacy.Text = lblClassChangeStatus.Text;
                // Turns the buttons off again, since UpdateClassChangeUiState may have enabled
                // them before the exception was thrown.
                btnClassChangeRequest.IsEnabled = false;
                btnClassChangeRequestLegacy.IsEnabled = false;
            }
        }

        /// <summary>
        /// The two buttons share the token and character checks, but each one depends only on its
        /// own combo's selection. For example, a selected main combo with an empty legacy combo
        /// enables just the main button.
        /// </summary>
        private void UpdateClassChangeUiState()
        {
            btnClassChangeRequest.IsEnabled = !string.IsNullOrWhiteSpace(launcherApiToken)
                && GetSelectedAccountPageCharacter() != null
                && comboClassChangeTarget.SelectedItem is LauncherClassChangeOption;
            btnClassChangeRequestLegacy.IsEnabled = !string.IsNullOrWhiteSpace(launcherApiToken)
                && GetSelectedAccountPageCharacter() != null
                && comboClassChangeTargetLegacy.SelectedItem is LauncherClassChangeOption;
        }

        /// <summary>
        /// Runs as an async void event handler. It picks the character, then the target from the
        /// combo that matches the clicked button, awaits the confirmation overlay, disables both
        /// buttons, and posts the request. On success it refreshes the account page; on refusal or
        /// exception it shows a notice. The finally block recomputes the buttons on every path
        /// after the post, including the early return on success.
        /// </summary>
        private async void ClassChangeRequest_Click(object sender, RoutedEventArgs e)
        {
            var character = GetSelectedAccountPageCharacter();
            if (character == null)
            {
                // Only the main label is updated on this path, and no buttons have been disabled
                // yet.
                lblClassChangeStatus.Text = T("classChange.selectCharacter");
                return;
            }
            // Only the legacy button maps to the legacy combo; any other sender reads the main
            // combo.
            var sourceCombo = sender == btnClassChangeRequestLegacy ? comboClassChangeTargetLegacy : comboClassChangeTarget;
            if (sourceCombo.SelectedItem is not LauncherClassChangeOption targetClass)
            {
                lblClassChangeStatus.Text = T("classChange.selectClass");
                lblClassChangeStatusLegacy.Text = lblClassChangeStatus.Text;
                return;
            }
            // Waits until the overlay's Confirm or Cancel button completes the task. Cancelling
            // returns before anything is disabled or sent.
            var confirmed = await ShowClassChangeConfirmAsync(character, targetClass);
            if (!confirmed)
            {
                return;
            }
            // Both buttons are disabled during the post so that neither can send a second request
            // while the first is awaited.
            btnClassChangeRequest.IsEnabled = false;
            btnClassChangeRequestLegacy.IsEnabled = false;
            lblClassChangeStatus.Text = string.Format(T("classChange.sending"), targetClass.ClassId);
            lblClassChangeStatusLegacy.Text = lblClassChangeStatus.Text;
            try
            {
                // The body carries the character name and the numeric ClassId of the target, not
                // its display name.
                var response = await LauncherApiPost<LauncherClassChangeResponse>("class-change/execute", new { character = character.Name, targetClass = targetClass.ClassId });
                if (response?.Ok == true)
                {
                    lblClassChangeStatus.Text = response.Message ?? T("classChange.success");
                    lblClassChangeStatusLegacy.Text = lblClassChangeStatus.Text;
                    // This awaited refresh runs before finally, so the buttons are recomputed from
                    // the reloaded data.
                    await RefreshAccountPageData(false);
                    return;
                }
                var error = FormatClassChangeError(response?.Error, response?.Message);
                lblClassChangeStatus.Text = error;
                lblClassChangeStatusLegacy.Text = error;
                // The notice task is awaited, so finally re-enables the buttons only after the
                // user dismisses the notice.
                await ShowClassChangeNoticeAsync(T("classChange.refusedTitle"), error);
            }
            catch (Exception ex)
            {
                Log("ClassChangeRequest erro: " + ex.Message);
                var message = T("classChange.connectionFail");
                lblClassChangeStatus.Text = message;
                lblClassChangeStatusLegacy.Text = message;
                await ShowClassChangeNoticeAsync(T("classChange.connectionFailTitle"), message);
            }
            finally
            {
                UpdateClassChangeUiState();
            }
        }

        /// <summary>
        /// All dialogs in this class share one overlay and one classChangeDialogSource field. Each
        /// Show call overwrites the field, so only the most recently opened dialog's task receives
        /// the button result.
        /// </summary>
        private Task<bool> ShowClassChangeConfirmAsync(LauncherCharacter character, LauncherClassChangeOption targetClass)
        {
            lblClassChangeDialogTitle.Text = T("classChange.title");
            lblClassChangeDialogTitle.Foreground = Brushes.DeepSkyBlue;
            lblClassChangeDialogMain.Text = string.Format(T("classChange.confirmMain"), character.Name, targetClass.Name);
            // The detail line shows ClassId, the formatted price and the currency; a non-blank
            // warning is appended after a blank line.
            var detail = string.Format(T("classChange.confirmDetail"), targetClass.ClassId, FormatOptionalAmount(targetClass.Price, true), targetClass.Currency);
            if (!string.IsNullOrWhiteSpace(targetClass.Warning))
            {
                detail += "\n\n" + targetClass.Warning;
            }
            lblClassChangeDialogDetail.Text = detail;
            btnClassChangeDialogConfirm.Content = T("button.confirm");
            btnClassChangeDialogCancel.Content = T("button.cancel");
            // Cancel is made visible explicitly because the notice dialogs collapse it.
            btnClassChangeDialogCancel.Visibility = Visibility.Visible;
            gridClassChangeDialog.Visibility = Visibility.Visible;
            classChangeDialogSource = new TaskCompletionSource<bool>();
            return classChangeDialogSource.Task;
        }

        /// <summary>
        /// This is a notice with a gold title and one button. With Cancel hidden, the task
        /// completes with true when the user presses Confirm.
        /// </summary>
        private Task<bool> ShowClassChangeNoticeAsync(string title, string message)
        {
            lblClassChangeDialogTitle.Text = title;
            lblClassChangeDialogTitle.Foreground = Brushes.Gold;
            lblClassChangeDialogMain.Text = message;
            lblClassChangeDialogDetail.Text = T("classChange.fixAndRefresh");
            btnClassChangeDialogConfirm.Content = T("button.understood");
            btnClassChangeDialogCancel.Visibility = Visibility.Collapsed;
            gridClassChangeDialog.Visibility = Visibility.Visible;
            classChangeDialogSource = new TaskCompletionSource<bool>();
            return classChangeDialogSource.Task;
        }

        /// <summary>
        /// Uses the same overlay and task pattern to tell the user where a claimed reward was
        /// delivered, with the character name placed in the main text.
        /// </summary>
        private Task<bool> ShowRewardGremoryInstructionAsync(string characterName)
        {
            lblClassChangeDialogTitle.Text = T("reward.claimDeliveredTitle");
            lblClassChangeDialogTitle.Foreground = Brushes.DeepSkyBlue;
            lblClassChangeDialogMain.Text = string.Format(T("reward.claimDeliveredMain"), characterName);
            lblClassChangeDialogDetail.Text = T("reward.claimDeliveredDetail");
            btnClassChangeDialogConfirm.Content = T("button.ok");
            btnClassChangeDialogCancel.Visibility = Visibility.Collapsed;
            gridClassChangeDialog.Visibility = Visibility.Visible;
            classChangeDialogSource = new TaskCompletionSource<bool>();
            return classChangeDialogSource.Task;
        }

        /// <summary>
        /// Announces a granted monthly reward in the in-window dialog, with the item's image when
        /// there is one; detail replaces the default "press K in game" text.
        /// </summary>
        private Task<bool> ShowMonthlyRewardGrantedNoticeAsync(string characterName, string itemName, string? imageUrl, int quantity, string? detail)
        {
            lblClassChangeDialogTitle.Text = T("reward.grantedTitle");
            lblClassChangeDialogTitle.Foreground = Brushes.DeepSkyBlue;
            lblClassChangeDialogMain.Text = string.Format(T("reward.grantedMain"), characterName, itemName, quantity);
            lblClassChangeDialogDetail.Text = detail ?? T("reward.claimDeliveredDetail");
            // The fallback URL lets CreateItemBitmap try a generic image. The image appears only
            // when a source was produced, and CompleteClassChangeDialog collapses it again so
            // other dialogs don't show a stale item.
            imgClassChangeDialogItem.Source = CreateItemBitmap(imageUrl, FallbackItemImageUrl);
            imgClassChangeDialogItem.Visibility = imgClassChangeDialogItem.Source != null ? Visibility.Visible : Visibility.Collapsed;
            btnClassChangeDialogConfirm.Content = T("button.ok");
            btnClassChangeDialogCancel.Visibility = Visibility.Collapsed;
            gridClassChangeDialog.Visibility = Visibility.Visible;
            classChangeDialogSource = new TaskCompletionSource<bool>();
            return classChangeDialogSource.Task;
        }

        private void ClassChangeDialogConfirm_Click(object sender, RoutedEventArgs e)
        {
            CompleteClassChangeDialog(true);
        }

        private void ClassChangeDialogCancel_Click(object sender, RoutedEventArgs e)
        {
            CompleteClassChangeDialog(false);
        }

        /// <summary>
        /// Closing restores the overlay defaults: the item image is hidden and Cancel is visible
        /// again. TrySetResult tolerates a source that is already completed, the null check covers
        /// a click with no pending dialog, and clearing the field drops the finished task.
        /// </summary>
        private void CompleteClassChangeDialog(bool result)
        {
            gridClassChangeDialog.Visibility = Visibility.Collapsed;
            imgClassChangeDialogItem.Visibility = Visibility.Collapsed;
            btnClassChangeDialogCancel.Visibility = Visibility.Visible;
            classChangeDialogSource?.TrySetResult(result);
            classChangeDialogSource = null;
        }

        /// <summary>
        /// A non-blank message takes priority and is combined with the code in one format string.
        /// Otherwise known codes map to localized text, an unknown non-blank code is shown as a
        /// code, and a blank or null code gives the generic refusal. For example, ("same_class",
        /// null) gives the same-class text, and ("x", "msg") gives refusedWithCode filled with x
        /// and msg.
        /// </summary>
        private string FormatClassChangeError(string? error, string? message = null)
        {
            if (!string.IsNullOrWhiteSpace(message))
            {
                return string.Format(T("classChange.refusedWithCode"), error, message);
            }
            return error switch
            {
                "account_online" => T("classChange.error.accountOnline"),
                "equipment_not_empty" => T("classChange.error.equipmentNotEmpty"),
                "insufficient_wcoinc" => T("classChange.error.insufficientWcoin"),
                "same_class" => T("classChange.error.sameClass"),
                "class_change_disabled" => T("classChange.error.disabled"),
                "invalid_target_class" => T("classChange.error.invalidTarget"),
                "character_not_found" => T("classChange.error.characterNotFound"),
                "unauthorized" => T("classChange.error.unauthorized"),
                _ => string.IsNullOrWhiteSpace(error) ? T("classChange.refused") : string.Format(T("classChange.refusedCodeOnly"), error)
            };
        }

        /// <summary>
        /// Unlike FormatClassChangeError, a non-blank message is returned verbatim with no code
        /// attached. Several different delivery failures collapse into one "delivery not confirmed"
        /// summary.
        /// </summary>
        private string FormatRewardClaimError(string? error, string? message, string? build = null, string? delivery = null)
        {
            if (!string.IsNullOrWhiteSpace(message))
            {
                return message;
            }

            var summary = error switch
            {
                "account_online" => T("reward.error.accountOnline"),
                "character_online" => T("reward.error.characterOnline"),
                "inventory_full" => T("reward.error.inventoryFull"),
                "inventory_write_failed" => T("reward.error.deliveryNotConfirmed"),
                "inventory_update_failed" => T("reward.error.deliveryNotConfirmed"),
                "inventory_verify_failed" => T("reward.error.deliveryNotConfirmed"),
                "gremory_delivery_failed" => T("reward.error.deliveryNotConfirmed"),
                "gremory_delivery_unavailable" => T("reward.error.deliveryNotConfirmed"),
                "account_index_missing" => T("reward.error.deliveryNotConfirmed"),
                "reward_register_failed" => T("reward.error.deliveryNotConfirmed"),
                "vip_required" => T("reward.error.vipRequired"),
                "character_level_required" => T("reward.level401Required"),
                "already_claimed" => T("reward.error.alreadyClaimed"),
                "character_not_found" => T("reward.error.characterNotFound"),
                "invalid_character" => T("reward.error.invalidCharacter"),
                _ => T("reward.claimError")
            };

            // The code line is added only for a non-blank error that is a delivery diagnostic:
            // either the delivery is "gremory_case", or the error contains one of three
            // substrings. For example, error "gremory_delivery_failed" with build "b1" yields the
            // summary plus "\nCódigo: gremory_delivery_failed | API: b1". Error "inventory_full"
            // with no delivery value yields the summary alone.
            if (!string.IsNullOrWhiteSpace(error))
            {
                var isDeliveryDiagnostic =
                    string.Equals(delivery, "gremory_case", StringComparison.OrdinalIgnoreCase) ||
                    error.Contains("gremory", StringComparison.OrdinalIgnoreCase) ||
                    error.Contains("reward_register", StringComparison.OrdinalIgnoreCase) ||
                    error.Contains("account_index", StringComparison.OrdinalIgnoreCase);
                if (isDeliveryDiagnostic)
                {
                    var diagnostic = "Código: " + error;
                    if (!string.IsNullOrWhiteSpace(build))
                    {
                        diagnostic += " | API: " + build;
                    }
                    summary += "\n" + diagnostic;
                }
            }

            return summary;
        }

        /// <summary>
        /// Both sides are trimmed and compared case-insensitively, and the first match wins if
        /// names repeat. A blank name returns null without searching.
        /// </summary>
        private LauncherCharacter? FindAccountPageCharacter(string? characterName)
        {
            if (string.IsNullOrWhiteSpace(characterName))
            {
                return null;
            }

            var normalizedName = NormalizeCharacterName(characterName);
            return currentAccountPageCharacters.FirstOrDefault(c =>
                string.Equals(NormalizeCharacterName(c.Name), normalizedName, StringComparison.OrdinalIgnoreCase));
        }

        private static string NormalizeCharacterName(string? characterName)
        {
            return (characterName ?? "").Trim();
        }

        /// <summary>
        /// Builds a placeholder with ClassId -1, which makes ApplyAccountPageCharacterDetails skip
        /// the class icon. GetClassGlowColor then has only the class name text to match on.
        /// </summary>
        private static LauncherCharacter CreateAccountPageCharacterShell(string name)
        {
            return new LauncherCharacter
            {
                Name = SafeText(name, "Personagem"),
                ClassName = "Classe indisponível",
                ClassId = -1
            };
        }

        /// <summary>
        /// With no character, the page shows placeholder texts, clears the icon, sets a fixed brown
        /// border with no glow, and passes null so all twelve equipment slots render empty. In both
        /// branches the resets label is blanked and collapsed.
        /// </summary>
        private void ApplyAccountPageCharacterDetails(LauncherCharacter? character)
        {
            if (character == null)
            {
                lblAccountPageCharacter.Text = T("account.noCharacter");
                lblAccountPageClass.Text = T("account.createCharacter");
                lblAccountPageLevel.Text = "Level total = -";
                lblAccountPageResets.Text = "";
                lblAccountPageResets.Visibility = Visibility.Collapsed;
                imgAccountPageCharacterIcon.Source = null;
                borderAccountPageCharacterIcon.BorderBrush = new SolidColorBrush(Color.FromRgb(74, 58, 39));
                borderAccountPageCharacterIcon.Effect = null;
                ApplyEquipmentSlots(null);
                return;
            }

            lblAccountPageCharacter.Text = character.Name;
            lblAccountPageClass.Text = T("account.class") + ": " + SafeText(character.ClassName, T("account.class"));
            lblAccountPageLevel.Text = FormatCharacterLevel(character);
            lblAccountPageResets.Text = "";
            lblAccountPageResets.Visibility = Visibility.Collapsed;
            // A negative ClassId, as on a shell character, leaves the icon empty instead of
            // building a bitmap.
            imgAccountPageCharacterIcon.Source = character.ClassId >= 0 ? CreateCharacterIconBitmap(character) : null;
            ApplyCharacterPortraitGlow(character);
            ApplyEquipmentSlots(character.Equipment);
        }

        /// <summary>
        /// The border and a drop shadow share one colour. ShadowDepth 0 centres the blur around the
        /// border, so it reads as a halo rather than an offset shadow.
        /// </summary>
        private void ApplyCharacterPortraitGlow(LauncherCharacter character)
        {
            var glowColor = GetClassGlowColor(character);
            borderAccountPageCharacterIcon.BorderBrush = new SolidColorBrush(glowColor);
            borderAccountPageCharacterIcon.Effect = new DropShadowEffect
            {
                BlurRadius = 24,
                Color = glowColor,
                ShadowDepth = 0,
                Opacity = 0.55
            };
        }

        /// <summary>
        /// Derives an index by integer division of ClassId by 16, so ClassId 33 gives 2 and a
        /// negative ClassId gives -1. Rules are tried in a fixed order and the first hit wins, with
        /// a name substring or an index able to trigger each rule. For example, a name containing
        /// "elf" with ClassId 16 returns green, because the elf rule runs before the knight rule.
        /// The name is lower-cased with the invariant culture, so "ELF" also matches.
        /// </summary>
        private static Color GetClassGlowColor(LauncherCharacter character)
        {
            var classIndex = character.ClassId >= 0 ? character.ClassId / 16 : -1;
            var className = (character.ClassName ?? "").ToLowerInvariant();

            if (className.Contains("elf") || classIndex == 2)
            {
                return Color.FromRgb(52, 255, 181);
            }

            if (className.Contains("wizard") || className.Contains("mage") || classIndex == 0 || classIndex == 8 || classIndex == 12)
            {
                return Color.FromRgb(56, 200, 255);
            }

            if (className.Contains("knight") || classIndex == 1 || classIndex == 13)
            {
                return Color.FromRgb(255, 90, 80);
            }

            if (className.Contains("lord") || classIndex == 4)
            {
                return Color.FromRgb(215, 154, 255);
            }

            if (className.Contains("gladiator") || classIndex == 3)
            {
                return Color.FromRgb(255, 210, 74);
            }

            if (className.Contains("summoner") || classIndex == 5)
            {
                return Color.FromRgb(255, 86, 181);
            }

            if (className.Contains("fighter") || classIndex == 6)
            {
                return Color.FromRgb(255, 122, 42);
            }

            if (className.Contains("lancer") || classIndex == 7)
            {
                return Color.FromRgb(128, 168, 255);
            }

            if (className.Contains("slayer") || classIndex == 9)
            {
                return Color.FromRgb(255, 56, 96);
            }

            if (className.Contains("gun") || classIndex == 10)
            {
                return Color.FromRgb(89, 255, 232);
            }

            if (className.Contains("kundun") || classIndex == 11)
            {
                return Color.FromRgb(246, 242, 170);
            }

            if (className.Contains("alchemist") || classIndex == 14)
            {
                return Color.FromRgb(141, 255, 99);
            }

            if (className.Contains("crusader") || classIndex == 15)
            {
                return Color.FromRgb(255, 176, 58);
            }

            // Reached when no substring matches and the index is outside 0 to 15, including -1 for
            // negative ClassIds.
            return Color.FromRgb(0, 229, 255);
        }

        /// <summary>
        /// A null account is handled throughout. Every balance shows "-" because its availability
        /// flag defaults to false. VIP has three states: unavailable, active, and free. The login
        /// list is rebuilt from scratch on each call.
        /// </summary>
        private void ApplyAccountDetails(LauncherAccount? account)
        {
            var balances = account?.Balances;
            lblAccountPageCoins.Text = T("account.coins") + ": " + FormatOptionalAmount(balances?.Currency, balances?.CurrencyAvailable ?? false);
            lblAccountPageWCoin.Text = "WCoinC: " + FormatOptionalAmount(balances?.WCoin, balances?.WCoinAvailable ?? false);
            lblAccountPageRuud.Text = "Ruud: " + FormatOptionalAmount(balances?.Ruud, balances?.RuudAvailable ?? false);
            lblAccountPageZen.Text = "Zen: " + FormatOptionalAmount(balances?.Zen, balances?.ZenAvailable ?? false);

            var vip = account?.Vip;
            // Missing VIP data and VIP data marked unavailable both show the unavailable text.
            if (vip == null || !vip.Available)
            {
                lblAccountPageVipName.Text = T("account.vip") + ": " + T("account.unavailable");
                lblAccountPageVipTime.Text = T("account.remaining") + ": -";
                lblAccountPageVipExpires.Text = T("account.expiresAt") + ": -";
            }
            else if (vip.Active)
            {
                lblAccountPageVipName.Text = "VIP: Ativo";
                lblAccountPageVipTime.Text = T("account.remaining") + ": " + FormatVipRemaining(vip);
                lblAccountPageVipExpires.Text = T("account.expiresAt") + ": " + FormatApiDate(vip.ExpiresAt);
            }
            else
            {
                lblAccountPageVipName.Text = "VIP: Free";
                lblAccountPageVipTime.Text = T("account.noActiveVip");
                lblAccountPageVipExpires.Text = T("account.expiresAt") + ": -";
            }

            AccountLastLogins.Clear();
            var logins = account?.LastLogins ?? new List<LauncherLastLogin>();
            if (logins.Count == 0)
            {
                lblAccountPageLastLoginsStatus.Text = "Nenhum login recente encontrado.";
            }
            else
            {
                // The status counts every returned login but the list shows at most five. For
                // example, 8 logins show "8 registro(s) recente(s)." with 5 rows.
                lblAccountPageLastLoginsStatus.Text = $"{logins.Count} registro(s) recente(s).";
                foreach (var login in logins.Take(5))
                {
                    var title = SafeText(login.Character, "Conta") + " - " + FormatApiDate(login.ConnectedAt);
                    var server = SafeText(login.Server, "Servidor");
                    var disconnected = FormatApiDate(login.DisconnectedAt);
                    // The IP segment is omitted entirely when blank, rather than shown empty.
                    var ip = string.IsNullOrWhiteSpace(login.Ip) ? "" : "  |  IP " + login.Ip;
                    AccountLastLogins.Add(new AccountLastLoginViewModel
                    {
                        Title = title,
                        Detail = server + "  |  Saiu: " + disconnected + ip
                    });
                }
            }
        }

        /// <summary>
        /// Returns "-" when the amount is unavailable. An available but null amount counts as 0.
        /// Whole values use N0 and fractional ones use N2 in PtBrCulture, so 1234 has no decimals
        /// and 1234.5 shows two.
        /// </summary>
        private static string FormatOptionalAmount(decimal? amount, bool available)
        {
            if (!available) return "-";
            var value = amount ?? 0;
            return value == decimal.Truncate(value)
                ? value.ToString("N0", PtBrCulture)
                : value.ToString("N2", PtBrCulture);
        }

        /// <summary>
        /// Returns "ativo" when no seconds are reported, and clamps negatives to zero. For example,
        /// 90000 s gives "1d 1h", 5400 s gives "1h 30min", and 59 s gives "0min".
        /// </summary>
        private static string FormatVipRemaining(LauncherVip vip)
        {
            if (!vip.SecondsRemaining.HasValue) return "ativo";
            var span = TimeSpan.FromSeconds(Math.Max(0, vip.SecondsRemaining.Value));
            if (span.TotalDays >= 1) return $"{(int)span.TotalDays}d {span.Hours}h";
            if (span.TotalHours >= 1) return $"{(int)span.TotalHours}h {span.Minutes}min";
            return $"{span.Minutes}min";
        }

        /// <summary>
        /// Strings without an offset are read as local time, and all results are converted to local
        /// time. Unparseable text is returned unchanged instead of being replaced.
        /// </summary>
        private static string FormatApiDate(string? value)
        {
            if (string.IsNullOrWhiteSpace(value)) return "-";
            if (DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var parsed))
            {
                return parsed.ToLocalTime().ToString("dd/MM/yyyy HH:mm", PtBrCulture);
            }
            return value;
        }

        /// <summary>
        /// Trims non-blank values, so padded API text is displayed without its surrounding spaces.
        /// </summary>
        private static string SafeText(string? value, string fallback)
        {
            return string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
        }

        /// <summary>
        /// Always produces the same twelve slots in this fixed order, whatever the dictionary
        /// holds, and dictionary keys outside this list are ignored. Clearing first rebuilds the
        /// bound collection on each call.
        /// </summary>
        private void ApplyEquipmentSlots(Dictionary<string, LauncherEquipmentSlot>? equipment)
        {
            LauncherEquipmentSlots.Clear();
            var keys = new[]
            {
                "right_hand", "left_hand", "helm", "armor", "pants", "gloves", "boots",
                "wings", "pet", "pendant", "ring_left", "ring_right"
            };
            foreach (var key in keys)
            {
                LauncherEquipmentSlot? slot = null;
                // With a null dictionary the lookup is skipped and slot stays null, so the slot is
                // treated as empty.
                equipment?.TryGetValue(key, out slot);
                var hex = slot?.Hex ?? "";
                // A slot counts as empty if it is missing, flagged empty, has blank hex, or fails
                // IsLikelyRealItem for its key.
                var empty = slot == null || slot.Empty || string.IsNullOrWhiteSpace(hex) || !IsLikelyRealItem(slot, key);
                // The null-forgiving operator holds here because empty is false only when slot is
                // non-null.
                var shortName = empty ? "VAZIO" : GetCorrectedItemDisplayName(slot!);
                var itemId = empty ? null : GetCorrectedItemId(slot!);
                var imageUrl = empty ? null : GetItemImageUrl(slot!);
                var fallbackImageUrl = empty ? null : GetFallbackItemImageUrl(slot!);
                // DisplayCode is the shortened item name, or "VAZIO" for empty slots. IconSource
                // tries the primary URL with the fallback chain, and the chain string is also kept
                // for later use. Canvas placement comes only from the slot key, so empty slots
                // keep their positions.
                LauncherEquipmentSlots.Add(new LauncherEquipmentSlotViewModel
                {
                    Key = key,
                    ShortName = SlotShortName(key),
                    DisplayCode = ShortenItemName(shortName),
                    Tooltip = empty
                        ? SlotFullName(key) + ": vazio"
                        : $"{SlotFullName(key)}\n{shortName}\nSecao: {itemId?.Section}  Indice: {itemId?.Index}\nHex: {hex}",
                    IconSource = CreateItemBitmap(imageUrl, fallbackImageUrl),
                    FallbackIconSource = fallbackImageUrl,
                    DisplayBrush = empty ? (Brush)FindResource("InkDim") : (Brush)FindResource("Amber"),
                    CanvasLeft = GetEquipmentCanvasLeft(key),
                    CanvasTop = GetEquipmentCanvasTop(key),
                    CanvasWidth = GetEquipmentCanvasWidth(key),
                    CanvasHeight = GetEquipmentCanvasHeight(key)
                });
            }
        }

        /// <summary>
        /// A URL supplied by the API is normalized and used only if IsPreferredItemImageUrl accepts
        /// it. Otherwise the URL is built from the corrected item id, and it is null when no id can
        /// be derived.
        /// </summary>
        private static string? GetItemImageUrl(LauncherEquipmentSlot slot)
        {
            if (!string.IsNullOrWhiteSpace(slot?.ImageUrl))
            {
                var apiImageUrl = NormalizeTortelixImageUrl(slot.ImageUrl);
                if (IsPreferredItemImageUrl(apiImageUrl)) return apiImageUrl;
            }

            var itemId = GetCorrectedItemId(slot);
            return itemId.HasValue ? GetResourceItemImageUrl(itemId.Value.Section, itemId.Value.Index) : null;
        }

        /// <summary>
        /// Returns distinct URLs joined with "|": the corrected index first, then alternates
        /// computed from the slot's own Index when present, then the generic fallback last.
        /// Distinct keeps the first occurrence, so the order is preserved. For example, section 5,
        /// index 12 and an alternate of 13 give ".../5/12.webp|.../5/13.webp|" followed by the
        /// fallback.
        /// </summary>
        private static string? GetFallbackItemImageUrl(LauncherEquipmentSlot slot)
        {
            var itemId = GetCorrectedItemId(slot);
            if (!itemId.HasValue) return null;

            var section = itemId.Value.Section;
            var rawIndex = itemId.Value.Index;
            var alternateIndex = slot?.Index ?? rawIndex;
            var urls = new List<string> { GetResourceItemImageUrl(section, rawIndex) };
            foreach (var index in GetAlternateItemIconIndexes(section, alternateIndex, rawIndex))
            {
                urls.Add(GetResourceItemImageUrl(section, index));
            }
            urls.Add(FallbackItemImageUrl);
            return string.Join("|", urls.Distinct(StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Builds the URL as base/section/index.webp; for example, section 0 and index 3 give
        /// "{ItemImageBaseUrl}/0/3.webp".
        /// </summary>
        private static string GetResourceItemImageUrl(int section, int index)
        {
            return $"{ItemImageBaseUrl}/{section}/{index}.webp";
        }

        private static string NormalizeTortelixImageUrl(string url)
        {
            // Trimming first lets the prefix checks work on values that arrive padded.
            var value = url.Trim();
            // Site-relative paths are made absolute; /tortelix/ uses the site base, while
            // /resources/ and /item/ use the app base.
            if (value.StartsWith("/tortelix/", StringComparison.OrdinalIgnoreCase))
            {
                return TortelixSiteBaseUrl + value;
            }
            if (value.StartsWith("/resources/", StringComparison.OrdinalIgnoreCase) ||
                value.StartsWith("/item/", StringComparison.OrdinalIgnoreCase))
            {
                return TortelixAppBaseUrl + value;
            }
            // Absolute resource URLs without the /tortelix/ segment are rewritten to include it;
            // other URLs pass through trimmed.
            return value.Replace(
                "https://www.tortelix.example/resources/",
                "https://www.tortelix.example/tortelix/resources/",
                StringComparison.OrdinalIgnoreCase);
        }
    }
}
