/*
 * Collects the daily reward for a chosen character through the launcher API and keeps three status
 * labels and three claim buttons in step. A click starts the claim without awaiting it. The claim
 * first checks for a login token and resolves a character, refreshing account data once if none is
 * selected. It then disables the buttons and posts the claim. Button state is restored from the
 * reward status the server returns or, if none comes back, from the cached currentLauncherReward.
 * A struct with the field layout of the Win32 FLASHWINFO structure is also declared here.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;

namespace CalvoTia;

public partial class MainWindow : Window
{
    /// <summary>
    /// Sequential layout keeps the fields in declared order so the struct can be marshaled to
    /// native code, where cbSize is expected to hold the struct's own size in bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct WatchFlashInfo
    {
        public uint cbSize;
        public IntPtr hwnd;
        public uint dwFlags;
        public uint uCount;
        public uint dwTimeout;
    }

    private void MonthlyRewardCollect_Click(object sender, RoutedEventArgs e)
    {
        // The claim is not awaited, so the handler returns at once while the claim goes on through
        // its awaits.
        ClaimDailyRewardAsync();
    }

    /// <summary>
    /// Because this is async void, callers cannot await it or see its exceptions, so the disabled
    /// buttons are what stop another claim while the request is pending.
    /// </summary>
    private async void ClaimDailyRewardAsync()
    {
        if (string.IsNullOrWhiteSpace(launcherApiToken))
        {
            SetLauncherLoginStatus("Faca login primeiro.", false);
            SetAccountPageStatus("Faca login primeiro.", false);
            return;
        }

        // This is null when no character is chosen, and one refresh from the server is tried
        // before the claim is refused.
        var selected = GetSelectedRewardCharacter();
        if (selected == null)
        {
            lblDailyRewardStatus.Text = "Atualizando personagens...";
            lblAccountPageRewardStatus.Text = "Atualizando personagens...";
            lblMonthlyRewardStatus.Text = "Atualizando personagens...";
            await RefreshAccountPageData(false);
            // The sync must follow the refresh so that the second lookup sees the reloaded
            // character list.
            SyncMonthlyRewardCharacterSelection();
            selected = GetSelectedRewardCharacter();
        }

        if (selected == null)
        {
            string characterRequired = T("reward.error.invalidCharacter");
            lblDailyRewardStatus.Text = characterRequired;
            lblAccountPageRewardStatus.Text = characterRequired;
            lblMonthlyRewardStatus.Text = characterRequired;
            await ShowClassChangeNoticeAsync(T("reward.claimRefusedTitle"), characterRequired);
            return;
        }

        // The three buttons are disabled together so that no view can start a parallel claim
        // during the request.
        btnClaimDailyReward.IsEnabled = false;
        btnAccountPageClaimReward.IsEnabled = false;
        btnMonthlyRewardCollect.IsEnabled = false;
        lblDailyRewardStatus.Text = T("reward.collecting");
        lblAccountPageRewardStatus.Text = T("reward.collecting");
        lblMonthlyRewardStatus.Text = T("reward.collectingToday");

        try
        {
            // A null response or one with Ok false takes the refusal path, and a thrown exception
            // goes to the catch block.
            var claim = await LauncherApiPost<LauncherRewardClaimResponse>("rewards/claim", new { character = selected.Name });
            if (claim != null && claim.Ok)
            {
                ApplyRewardStatus(claim.Reward);
                string claimed = string.Format(T("reward.claimSuccess"), selected.Name);
                lblDailyRewardStatus.Text = claimed;
                lblAccountPageRewardStatus.Text = claimed;
                lblMonthlyRewardStatus.Text = claimed;
                await ShowRewardGremoryInstructionAsync(selected.Name);
            }
            else
            {
                Log($"ClaimDailyReward recusado: error={claim?.Error ?? "-"} build={claim?.Build ?? "-"} delivery={claim?.Delivery ?? "-"}");
                string refusalMessage = FormatRewardClaimError(claim?.Error, claim?.Message, claim?.Build, claim?.Delivery);
                // A reward status returned with the refusal decides button state. Without one, the
                // cached status decides: the first two buttons need only a known status, while the
                // monthly button also needs a selected character and CanClaim true.
                if (claim?.Reward != null)
                {
                    ApplyRewardStatus(claim.Reward);
                }
                else
                {
                    btnClaimDailyReward.IsEnabled = currentLauncherReward != null;
                    btnAccountPageClaimReward.IsEnabled = currentLauncherReward != null;
                    btnMonthlyRewardCollect.IsEnabled = GetSelectedRewardCharacter() != null && currentLauncherReward != null && currentLauncherReward.CanClaim;
                }
                lblDailyRewardStatus.Text = refusalMessage;
                lblAccountPageRewardStatus.Text = refusalMessage;
                lblMonthlyRewardStatus.Text = refusalMessage;
                await ShowClassChangeNoticeAsync(T("reward.claimRefusedTitle"), refusalMessage);
                // For already_claimed the cached status is corrected locally, with CanClaim set to
                // false and ClaimedToday to true, and ApplyRewardStatus then redraws the controls
                // so no claim is offered.
                if (string.Equals(claim?.Error, "already_claimed", StringComparison.OrdinalIgnoreCase) && currentLauncherReward != null)
                {
                    currentLauncherReward.CanClaim = false;
                    currentLauncherReward.ClaimedToday = true;
                    ApplyRewardStatus(currentLauncherReward);
                }
            }
        }
        catch (Exception ex)
        {
            Log("ClaimDailyReward erro: " + ex.Message);
            lblDailyRewardStatus.Text = T("reward.claimError");
            lblAccountPageRewardStatus.Text = T("reward.claimError");
            lblMonthlyRewardStatus.Text = T("reward.claimError");
            await ShowClassChangeNoticeAsync(T("reward.claimFailedTitle"), T("reward.claimError"));
            // After an exception every button is re-enabled whatever the cached status says, so
            // the user can retry.
            btnClaimDailyReward.IsEnabled = true;
            btnAccountPageClaimReward.IsEnabled = true;
            btnMonthlyRewardCollect.IsEnabled = true;
        }
    }
}
