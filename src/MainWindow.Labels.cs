/*
 * Keeps the launcher's on-screen text in step with the selected language and the current update
 * progress. SetUpdateState shows an update step and records which of its texts came from language
 * keys in currentUpdateStateKey, currentUpdateInfoKey and currentUpdateDetailKey.
 * ApplyLauncherLanguage later reads those fields, together with the stored server and reward
 * state, to redraw every label after currentLauncherLanguage changes. Text that was not a known
 * key stays as it was shown.
 */
using System.Collections.Generic;
using System.IO.Compression;
using System.Net.NetworkInformation;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace CalvoTia
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Each optional argument left null leaves its control untouched, so a caller can change
        /// just the state line and keep the earlier progress, info and speed text. The key is
        /// always stored and rendered through T.
        /// </summary>
        private void SetUpdateState(
            string key,
            double? progress = null,
            string info = null,
            string detail = null,
            bool? playEnabled = null)
        {
            // Storing the key is what lets ApplyLauncherLanguage redraw this label in a new
            // language.
            currentUpdateStateKey = key;
            labelAtualizacao.Text = T(key);
            if (progress.HasValue)
            {
                progressBar.Value = progress.Value;
            }
            if (info != null)
            {
                // The info string is kept as a key only when the current language's table in
                // launcherTexts contains it. For example, a computed "12 MB / 40 MB" is no key, so
                // currentUpdateInfoKey becomes null and the string is shown as given. A later
                // language switch then leaves that text alone.
                currentUpdateInfoKey = launcherTexts.TryGetValue(currentLauncherLanguage, out Dictionary<string, string> infoTexts) && infoTexts.ContainsKey(info)
                    ? info
                    : null;
                labelDownloadInfo.Text = currentUpdateInfoKey != null ? T(currentUpdateInfoKey) : info;
            }
            if (detail != null)
            {
                // Same rule as info: a detail that is not a known key is displayed as given and
                // excluded from later relabeling.
                currentUpdateDetailKey = launcherTexts.TryGetValue(currentLauncherLanguage, out Dictionary<string, string> detailTexts) && detailTexts.ContainsKey(detail)
                    ? detail
                    : null;
                labelDownloadSpeed.Text = currentUpdateDetailKey != null ? T(currentUpdateDetailKey) : detail;
            }
            // Only whether playEnabled has a value decides this step. The button state itself
            // comes from UpdatePlayButtonState.
            if (playEnabled.HasValue)
            {
                UpdatePlayButtonState();
            }
        }

        /// <summary>
        /// Call this after currentLauncherLanguage changes. It rewrites the fixed labels in both
        /// navigation bars and on the home, login, account, reward and class-change views. It then
        /// redraws the stateful labels from the fields recorded elsewhere, so nothing shows text
        /// from the previous language.
        /// </summary>
        private void ApplyLauncherLanguage()
        {
            btnNavHome.Content = T("nav.home");
            btnNavNews.Content = T("nav.news");
            btnNavRewards.Content = T("reward.viewRewards");
            btnNavClassChange.Content = T("nav.classChange");
            btnNavGrimoire.Content = T("nav.grimoire");
            btnNavConfig.Content = T("nav.config");
            btnNavRank.Content = T("nav.rank");
            btnNavShopVip.Content = T("nav.shopVip");
            btnNavTutorials.Content = T("nav.tutorials");
            btnNavAccount.Content = T("nav.account");
            btnTopHome.Content = T("nav.home");
            btnTopNews.Content = T("nav.news");
            AtualizarMarcaNoticias();
            btnTopRewards.Content = T("reward.viewRewards");
            btnTopClassChange.Content = T("nav.classChange");
            btnTopGrimoire.Content = T("nav.grimoire");
            btnTopConfig.Content = T("nav.config");
            btnTopRank.Content = T("nav.rank");
            btnTopShopVip.Content = T("nav.shopVip");
            btnTopAccount.Content = T("nav.account");
            txtNavigationTitle.Text = T("navigation.title");
            txtLiveSeason.Text = T("home.liveSeason");
            runWelcomePrefix.Text = T("home.welcomePrefix");
            txtHomeSubtitle.Text = T("home.subtitle");
            txtNextEventTitle.Text = T("events.next");
            txtEventScheduleTitle.Text = T("events.schedule");
            txtNewsTitle.Text = T("news.title");
            txtConnectTitle.Text = T("connect.title");
            // The play button is not given a fixed key here. UpdatePlayButtonState recomputes its
            // state, so a language switch does not override it.
            UpdatePlayButtonState();
            btnBackHome.Content = T("button.backHome");
            btnAccountRefresh.Content = T("button.refresh");
            btnHomeOpenAccount.Content = T("button.panel");
            btnHomeOpenRewards.Content = T("reward.viewRewards");
            btnHomeRewardHub.Content = T("reward.viewRewards");
            btnClassChangeRequest.Content = T("button.change");
            btnClassChangeRequestLegacy.Content = T("button.change");
            btnClaimDailyReward.Content = T("button.collect");
            btnAccountPageClaimReward.Content = T("button.collect");
            btnMonthlyRewardCollect.Content = T("reward.collectToday");
            txtStartupVersionLabel.Text = T("login.version");
            txtStartupLanguageLabel.Text = T("login.language");
            txtStartupLoginTitle.Text = T("login.title");
            lblStartupLoginStatus.Text = T("login.prompt");
            chkRememberStartupLogin.Content = T("login.remember");
            btnStartupLogin.Content = T("login.enter");
            btnStartupCreateAccount.Content = T("login.createAccount");
            btnStartupForgotPassword.Content = T("login.forgotPassword");
            lblAccountBalancesTitle.Text = T("account.balances");
            lblAccountVipTitle.Text = T("account.vip");
            lblDailyRewardTitle.Text = T("reward.daily");
            lblAccountPageRewardTitle.Text = T("reward.daily");
            lblHomeRewardTitleHub.Text = T("reward.daily");
            lblClassChangeTitle.Text = T("classChange.title");
            lblClassChangeTitleLegacy.Text = T("classChange.title");
            lblClassChangeTargetLabel.Text = T("classChange.target");
            lblClassChangeTargetLabelLegacy.Text = T("classChange.target");
            // The state line is always redrawn from its stored key. The info and speed lines are
            // redrawn only when SetUpdateState recorded them as keys, so free text such as speeds
            // stays untouched.
            labelAtualizacao.Text = T(currentUpdateStateKey);
            if (currentUpdateInfoKey != null)
            {
                labelDownloadInfo.Text = T(currentUpdateInfoKey);
            }
            if (currentUpdateDetailKey != null)
            {
                labelDownloadSpeed.Text = T(currentUpdateDetailKey);
            }
            // A null serverOnlineState means no server status has been applied yet. In that case
            // "--" is inserted into the status.playersOnline format instead of a player count.
            if (serverOnlineState.HasValue)
            {
                ApplyServerStatus(serverOnlineState.Value, playersOnlineState);
            }
            else
            {
                labelPlayersOnline.Text = string.Format(T("status.playersOnline"), "--");
            }
            // The reward and watch-account texts are rebuilt from their own stored state, so they
            // follow the new language too.
            ApplyRewardStatus(currentLauncherReward);
            ApplyWatchAccountsLanguage();
        }
    }
}
