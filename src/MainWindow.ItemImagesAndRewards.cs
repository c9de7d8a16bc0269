/*
 * Handles item images and the monthly reward calendar in the launcher window. When an item Image
 * fails to load, the failure handler walks the '|'-separated candidate sources kept in its Tag,
 * downloading each off the UI thread. Whenever a source is set, loaded or rebound, a dispatcher
 * pass flood-fills the light backdrop touching the bitmap's border to transparent, and the
 * ItemImageBackgroundCleanedProperty flag keeps each source from being cleaned twice. The file
 * also maps slot keys and item names to display labels, and builds 30 day view models from the
 * server's reward data or a built-in schedule, resolving each reward's icon from local files
 * before resource URLs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Http;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Interop;
using System.Windows.Threading;

namespace CalvoTia
{
    public partial class MainWindow
    {
        /// <summary>
        /// Each failure consumes one candidate from Tag and retries by calling itself, so the chain
        /// ends when a bitmap loads or Tag runs out; once Tag is no longer a non-empty string, the
        /// handler detaches and clears the source.
        /// </summary>
        private async void ItemImage_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            if (sender is not Image image)
                return;

            if (image.Tag is string attemptsToken && !string.IsNullOrWhiteSpace(attemptsToken))
            {
                var attempts = attemptsToken
                    .Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .ToArray();

                if (attempts.Length > 0)
                {
                    // The consumed source is dropped, so repeated failures walk the list once and
                    // Tag ends as null. Example: "a|b|c" loads a and leaves "b|c"; when a gives no
                    // bitmap, b is tried next.
                    image.Tag = attempts.Length > 1
                        ? string.Join("|", attempts.Skip(1))
                        : null;

                    // The new bitmap must be cleaned again, so the flag is reset before the source
                    // changes.
                    image.SetValue(ItemImageBackgroundCleanedProperty, false);
                    // The download runs off the UI thread; the bitmap comes back frozen.
                    var bitmap = await Task.Run(() => CreateRemoteBitmap(attempts[0]));
                    // A null bitmap counts as another failure of this candidate.
                    if (bitmap == null)
                    {
                        // Tag was already shortened above, so this call tries the next candidate;
                        // after the last one Tag is null, and the call ends in the detach branch
                        // below.
                        ItemImage_ImageFailed(sender, e);
                        return;
                    }
                    image.Source = bitmap;
                    image.Dispatcher.BeginInvoke((Action)(() => CleanItemImageBackground(image)), DispatcherPriority.Background);
                    return;
                }

                // Reached only when Tag holds nothing but separators or spaces, such as " | ",
                // which split to zero entries; the fallback result is assigned without a null
                // check.
                image.Tag = null;
                image.SetValue(ItemImageBackgroundCleanedProperty, false);
                image.Source = await Task.Run(() => CreateRemoteBitmap(FallbackItemImageUrl));
                image.Dispatcher.BeginInvoke((Action)(() => CleanItemImageBackground(image)), DispatcherPriority.Background);
                return;
            }

            // Unsubscribing stops later failures of this Image from reaching the retry logic.
            image.ImageFailed -= ItemImage_ImageFailed;
            image.Source = null;
        }

        /// <summary>
        /// The flag is not reset here, so an image that was already cleaned is left as it is.
        /// </summary>
        private void ItemImage_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is not Image image)
                return;

            QueueItemImageCleanup(image);
        }

        /// <summary>
        /// Raised when a binding pushes a new value into the Image, so the previous cleaned state
        /// no longer applies.
        /// </summary>
        private void ItemImage_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            if (sender is not Image image)
                return;

            image.SetValue(ItemImageBackgroundCleanedProperty, false);
            QueueItemImageCleanup(image);
        }

        /// <summary>
        /// Two passes at different priorities: if the first finds no BitmapSource yet, it returns
        /// without setting the flag, so the idle pass gets another chance; if the first cleaned it,
        /// the second stops at the flag check.
        /// </summary>
        private static void QueueItemImageCleanup(Image image)
        {
            image.Dispatcher.BeginInvoke((Action)(() => CleanItemImageBackground(image)), DispatcherPriority.Background);
            image.Dispatcher.BeginInvoke((Action)(() => CleanItemImageBackground(image)), DispatcherPriority.ApplicationIdle);
        }

        private static void CleanItemImageBackground(Image image)
        {
            if (image.Source is not BitmapSource sourceBitmap)
                return;

            // The flag is set before the work, so an image that cannot be cleaned (too large, or
            // nothing removed) is not scanned again on the next pass.
            if ((bool)image.GetValue(ItemImageBackgroundCleanedProperty))
                return;

            image.SetValue(ItemImageBackgroundCleanedProperty, true);
            var cleanedBitmap = RemoveEdgeWhiteBackdrop(sourceBitmap);
            // A null result leaves the original bitmap in place.
            if (cleanedBitmap != null)
                image.Source = cleanedBitmap;
        }

        /// <summary>
        /// Breadth-first flood fill from the four borders over 4-connected backdrop pixels, setting
        /// only their alpha to 0. Light areas enclosed by darker pixels stay opaque. Returns null
        /// for empty images, images over 512 pixels on either side, or when no pixel qualified.
        /// </summary>
        private static BitmapSource? RemoveEdgeWhiteBackdrop(BitmapSource source)
        {
            var width = source.PixelWidth;
            var height = source.PixelHeight;
            if (width <= 0 || height <= 0 || width > 512 || height > 512)
                return null;

            // Bgra32 guarantees 4 bytes per pixel in blue, green, red, alpha order, which the
            // offsets here and in IsEdgeBackdropPixel rely on.
            var bitmap = source.Format == PixelFormats.Bgra32
                ? source
                : new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
            // Example: a 64x48 image gives a stride of 256 bytes and a 12288-byte buffer.
            var stride = width * 4;
            var pixels = new byte[stride * height];
            bitmap.CopyPixels(pixels, stride, 0);

            // A pixel is marked visited even when it fails the backdrop test, so each pixel is
            // tested at most once and enqueued at most once.
            var visited = new bool[width * height];
            var queue = new Queue<int>();

            void TryEnqueue(int px, int py)
            {
                var pixelIndex = py * width + px;
                if (visited[pixelIndex])
                    return;

                visited[pixelIndex] = true;
                var pixelOffset = pixelIndex * 4;
                if (IsEdgeBackdropPixel(pixels, pixelOffset))
                    queue.Enqueue(pixelIndex);
            }

            // Seeds the top and bottom rows; for a one-row image both calls hit the same pixel,
            // and the visited check prevents a double enqueue.
            for (var x = 0; x < width; x++)
            {
                TryEnqueue(x, 0);
                TryEnqueue(x, height - 1);
            }

            // Starts at 1 and stops before height - 1 because the corners were already seeded by
            // the row loop.
            for (var y = 1; y < height - 1; y++)
            {
                TryEnqueue(0, y);
                TryEnqueue(width - 1, y);
            }

            var removed = false;
            // Only alpha is cleared; the colour bytes stay as they were, so the pixel still counts
            // as visited and is never re-tested.
            while (queue.Count > 0)
            {
                var pixelIndex = queue.Dequeue();
                var pixelOffset = pixelIndex * 4;
                pixels[pixelOffset + 3] = 0;
                removed = true;

                // Converts the flat index back to coordinates, e.g. index 130 with width 64 gives
                // px 2, py 2.
                var px = pixelIndex % width;
                var py = pixelIndex / width;
                if (px > 0) TryEnqueue(px - 1, py);
                if (px < width - 1) TryEnqueue(px + 1, py);
                if (py > 0) TryEnqueue(px, py - 1);
                if (py < height - 1) TryEnqueue(px, py + 1);
            }

            if (!removed)
                return null;

            // The copy keeps the source DPI so its displayed size matches, and is frozen before it
            // is returned.
            var cleanedBitmap = new WriteableBitmap(width, height, bitmap.DpiX, bitmap.DpiY, PixelFormats.Bgra32, null);
            cleanedBitmap.WritePixels(new Int32Rect(0, 0, width, height), pixels, stride, 0);
            cleanedBitmap.Freeze();
            return cleanedBitmap;
        }

        /// <summary>
        /// Accepts near-white pixels and light low-saturation greys. Example: (R200, G190, B180)
        /// has max 200, min 180 and spread 20, so it is backdrop; (240, 240, 200) fails pure white
        /// and has a spread of 40 &gt; 34, so it is kept.
        /// </summary>
        private static bool IsEdgeBackdropPixel(byte[] pixels, int offset)
        {
            byte blue = pixels[offset];
            byte green = pixels[offset + 1];
            byte red = pixels[offset + 2];
            byte alpha = pixels[offset + 3];
            // Already transparent pixels are rejected, which also stops the fill from spreading
            // through them.
            if (alpha == 0)
                return false;

            var maxChannel = Math.Max(red, Math.Max(green, blue));
            var minChannel = Math.Min(red, Math.Min(green, blue));

            var pureWhite = red >= 235 && green >= 235 && blue >= 235;
            var neutralLightBackdrop = maxChannel >= 188 && minChannel >= 170 && (maxChannel - minChannel) <= 34;

            return pureWhite || neutralLightBackdrop;
        }

        /// <summary>
        /// Both ring slots share one label; unknown keys are shown upper-cased.
        /// </summary>
        private static string SlotShortName(string key) => key switch
        {
            "right_hand" => "ARMA",
            "left_hand" => "ESC",
            "helm" => "HELM",
            "armor" => "ARM",
            "pants" => "PANT",
            "gloves" => "LUVA",
            "boots" => "BOTA",
            "wings" => "ASA",
            "pet" => "PET",
            "pendant" => "PEND",
            "ring_left" => "ANEL",
            "ring_right" => "ANEL",
            _ => key.ToUpperInvariant(),
        };

        /// <summary>
        /// Replacements are case-sensitive and the result is cut to 12 characters. Example:
        /// "Blessed Archangel Sword" becomes "Bless Arch Sword", then "Bless Arch S".
        /// </summary>
        private static string ShortenItemName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return "ITEM";

            var shortName = name
                .Replace("Bloodangel", "Blood")
                .Replace("Darkangel", "Dark")
                .Replace("Holyangel", "Holy")
                .Replace("Archangel", "Arch")
                .Replace("Blessed", "Bless")
                .Trim();

            return shortName.Length <= 12 ? shortName : shortName[..12];
        }

        /// <summary>
        /// Unknown keys are returned unchanged.
        /// </summary>
        private static string SlotFullName(string key) => key switch
        {
            "right_hand" => "Mao direita",
            "left_hand" => "Mao esquerda",
            "helm" => "Capacete",
            "armor" => "Armadura",
            "pants" => "Calca",
            "gloves" => "Luvas",
            "boots" => "Botas",
            "wings" => "Asa",
            "pet" => "Pet",
            "pendant" => "Pendant",
            "ring_left" => "Anel esquerdo",
            "ring_right" => "Anel direito",
            _ => key,
        };

        /// <summary>
        /// Rebuilds the bound collection from scratch with exactly 30 day entries, one per calendar
        /// day.
        /// </summary>
        private void BuildMonthlyRewards(LauncherReward? reward)
        {
            MonthlyRewardDays.Clear();
            var schedule = BuildMonthlyRewardSchedule(reward);
            // Clamped to 1..30, so a server day of 31 and a missing value on the 31st both display
            // as day 30; without reward data the local day of the month is used.
            int todayDay = Math.Min(Math.Max(reward?.TodayDay ?? DateTime.Now.Day, 1), 30);
            var claimedToday = reward?.ClaimedToday == true;
            var canClaim = reward?.CanClaim == true;
            var vipBlocked = string.Equals(reward?.BlockedReason, "vip_required", StringComparison.OrdinalIgnoreCase);
            var levelBlocked = string.Equals(reward?.BlockedReason, "character_level_required", StringComparison.OrdinalIgnoreCase);

            lblMonthlyRewardToday.Text = $"Hoje: dia {todayDay:00}  |  {(canClaim ? "disponível para coletar" : "aguardando próxima coleta")}";
            // The VIP block takes precedence over the level block, which takes precedence over the
            // claim state.
            lblMonthlyRewardStatus.Text = vipBlocked
                ? T("reward.vipOnly")
                : levelBlocked
                    ? T("reward.level401Required")
                    : canClaim
                        ? "Seu prêmio de hoje está liberado."
                        : "Você já coletou hoje ou o prêmio ainda não está disponível.";
            // Collecting also needs a non-null result from GetSelectedRewardCharacter.
            btnMonthlyRewardCollect.IsEnabled = canClaim && GetSelectedRewardCharacter() != null;

            for (int day = 1; day <= 30; day++)
            {
                var isToday = day == todayDay;
                var isPast = day < todayDay;
                // Days before today show as passed and later days as upcoming; today shows
                // collected or available depending on ClaimedToday.
                var state = isToday
                    ? claimedToday ? "COLETADO" : "HOJE"
                    : isPast ? "PASSOU" : "EM BREVE";
                var stateBrush = isToday
                    ? claimedToday ? (Brush)FindResource("Green") : (Brush)FindResource("Amber")
                    : isPast ? (Brush)FindResource("InkDim") : (Brush)FindResource("Cyan");
                var borderBrush = isToday
                    ? (Brush)FindResource("Amber")
                    : isPast ? (Brush)FindResource("Line") : (Brush)FindResource("LineStrong");
                var backgroundBrush = isToday
                    ? new SolidColorBrush(Color.FromRgb(33, 28, 9))
                    : isPast ? new SolidColorBrush(Color.FromRgb(15, 12, 10)) : new SolidColorBrush(Color.FromRgb(18, 14, 11));
                // BuildMonthlyRewardSchedule always returns 30 entries ordered by day 1..30, so
                // index day - 1 holds that day's reward.
                var dayReward = schedule[day - 1];
                MonthlyRewardDays.Add(new MonthlyRewardDayViewModel
                {
                    Day = day,
                    DayLabel = $"DIA {day:00}",
                    RewardName = dayReward.Name,
                    RewardDetail = dayReward.Detail,
                    RewardIconSource = CreateRewardIconBitmap(dayReward.Name),
                    RewardFallbackIconSource = GetRewardFallbackIconUrl(dayReward.Name),
                    StateLabel = state,
                    StateBrush = stateBrush,
                    BorderBrush = borderBrush,
                    BackgroundBrush = backgroundBrush,
                    Tooltip = $"Dia {day:00}: {dayReward.Name} - {dayReward.Detail}"
                });
            }
        }

        /// <summary>
        /// The server calendar is used only if it names every day from 1 to 30 after invalid
        /// entries are dropped; otherwise the whole built-in schedule is used, not a mix. Example:
        /// a calendar covering 29 days falls back entirely.
        /// </summary>
        private static List<MonthlyRewardDefinition> BuildMonthlyRewardSchedule(LauncherReward? reward)
        {
            var schedule = new List<MonthlyRewardDefinition>();
            if (reward?.Calendar != null)
            {
                foreach (var item in reward.Calendar.OrderBy(item => item.Day))
                {
                    // Days outside 1..30 and unnamed entries are skipped; a blank detail becomes
                    // "Premio".
                    if (item.Day < 1 || item.Day > 30 || string.IsNullOrWhiteSpace(item.Name))
                        continue;

                    schedule.Add(new MonthlyRewardDefinition(
                        item.Day,
                        item.Name.Trim(),
                        string.IsNullOrWhiteSpace(item.Detail) ? "Premio" : item.Detail.Trim()));
                }
            }

            // Only days 1..30 can survive the filter, so 30 distinct days means every day is
            // present. When a day appears twice, the stable ordering keeps the entry that came
            // first in the calendar.
            if (schedule.Select(item => item.Day).Distinct().Count() >= 30)
            {
                return schedule
                    .GroupBy(item => item.Day)
                    .Select(group => group.First())
                    .OrderBy(item => item.Day)
                    .ToList();
            }

            return DefaultMonthlyRewardSchedule();
        }

        /// <summary>
        /// Days 6 and 22 repeat the same Ruud box, and days 12 and 24 repeat Higher Magic Stone.
        /// </summary>
        private static List<MonthlyRewardDefinition> DefaultMonthlyRewardSchedule()
        {
            return new List<MonthlyRewardDefinition>
            {
                new(1, "Jewel of Harmony", "100 unidades"),
                new(2, "Jewel of Soul", "100 unidades"),
                new(3, "Jewel of Bless", "100 unidades"),
                new(4, "Jewel of Life", "100 unidades"),
                new(5, "Jewel of Creation", "100 unidades"),
                new(6, "Ruud Box [1,000]", "1.000 Ruud"),
                new(7, "Loch's Feather", "Material de asa"),
                new(8, "Condor Flame", "Material de asa level 3"),
                new(9, "Condor Feather", "Material de asa level 3"),
                new(10, "Golden Crest", "50 unidades"),
                new(11, "Uriel's Feather", "100 unidades"),
                new(12, "Higher Magic Stone", "20 unidades"),
                new(13, "Talisman of Luck", "10 unidades"),
                new(14, "Talisman of Chaos Assembly", "5 unidades"),
                new(15, "Shining Errtel Capsule [Fire]", "Errtel"),
                new(16, "Shining Errtel Capsule [Water]", "Errtel"),
                new(17, "Shining Errtel Capsule [Earth]", "Errtel"),
                new(18, "Shining Errtel Capsule [Wind]", "Errtel"),
                new(19, "Shining Errtel Capsule [Darkness]", "Errtel"),
                new(20, "Elemental Talisman of Luck", "10 unidades"),
                new(21, "Elemental Talisman of Chaos", "5 unidades"),
                new(22, "Ruud Box [1,000]", "1.000 Ruud"),
                new(23, "Lv.4 Wing Relic", "Relic asa level 4"),
                new(24, "Higher Magic Stone", "20 unidades"),
                new(25, "Jewel of Luck [Premium]", "Premium Luck"),
                new(26, "Jewel of Socket [Premium]", "Premium Socket"),
                new(27, "Jewel of + 9 [Premium]", "Premium +9"),
                new(28, "Jewel of +11 [Premium]", "Premium +11"),
                new(29, "Jewel of +13 [Premium]", "Premium +13"),
                new(30, "Jewel of +15 [Premium]", "Premium +15"),
            };
        }

        /// <summary>
        /// Tries, in order, a local file returned by GetRewardIconUrl, the local launcher copy of
        /// the resource URL, and finally a load from the URL with the shared fallback.
        /// </summary>
        private static BitmapSource CreateRewardIconBitmap(string rewardName)
        {
            var sourceUrl = GetRewardIconUrl(rewardName);
            if (File.Exists(sourceUrl))
                return CreateLocalBitmap(sourceUrl);

            var localPath = GetLocalLauncherImagePath(sourceUrl);
            if (!string.IsNullOrWhiteSpace(localPath) && File.Exists(localPath))
                return CreateLocalBitmap(localPath);

            return CreateItemBitmap(sourceUrl, GetRewardFallbackIconUrl(rewardName));
        }

        /// <summary>
        /// The first matching substring wins, so specific names must stay ahead of general ones.
        /// Example: "Elemental Talisman of Luck" also contains "talisman of luck", and "Talisman of
        /// Chaos Assembly" contains "chaos", so both are tested earlier. Names that match nothing
        /// get (14, 13).
        /// </summary>
        private static string GetRewardIconUrl(string rewardName)
        {
            var key = rewardName.ToLowerInvariant();
            (int Section, int Index) itemRef = key.Contains("elemental talisman of luck") ? (14, 189)
                : key.Contains("elemental talisman of chaos") ? (14, 190)
                : key.Contains("talisman of chaos assembly") ? (14, 96)
                : key.Contains("talisman of luck") ? (14, 53)
                : key.Contains("uriel") ? (20, 158)
                : key.Contains("bless") ? (14, 13)
                : key.Contains("soul") ? (14, 14)
                : key.Contains("chaos") ? (12, 15)
                : key.Contains("life") ? (14, 16)
                : key.Contains("creation") ? (14, 22)
                : key.Contains("harmony") ? (14, 42)
                : key.Contains("ruud box [1,000]") || key.Contains("ruud box [1000]") ? (14, 352)
                : key.Contains("ruud box [100]") ? (14, 402)
                : key.Contains("boss battle") ? (20, 109)
                : key.Contains("golden crest") ? (13, 468)
                : key.Contains("lower magic stone") ? (12, 404)
                : key.Contains("medium magic stone") ? (12, 405)
                : key.Contains("higher magic stone") ? (12, 406)
                : key.Contains("jewel of + 9") ? (18, 509)
                : key.Contains("jewel of +11") ? (18, 500)
                : key.Contains("jewel of +13") ? (18, 501)
                : key.Contains("jewel of +15") ? (18, 502)
                : key.Contains("jewel of luck") ? (18, 504)
                : key.Contains("jewel of socket") ? (18, 505)
                : key.Contains("kundun +1") ? (14, 11)
                : key.Contains("kundun +2") ? (14, 12)
                : key.Contains("kundun +3") ? (14, 13)
                : key.Contains("kundun +4") ? (14, 14)
                : key.Contains("guardian pack") ? (14, 465)
                : key.Contains("guardian") ? (14, 31)
                : key.Contains("gemstone") ? (14, 41)
                : key.Contains("loch") ? (13, 14)
                : key.Contains("silver medal") ? (14, 16)
                : key.Contains("gold medal") ? (14, 17)
                : key.Contains("reset fruit") ? (13, 54)
                : key.Contains("excellent") ? (14, 11)
                : key.Contains("condor flame") ? (13, 52)
                : key.Contains("condor feather") ? (13, 53)
                : key.Contains("lv.3 wing relic") ? (20, 116)
                : key.Contains("lv.4 wing relic") ? (20, 117)
                : key.Contains("lv.5 wing relic") ? (20, 118)
                : key.Contains("errtel capsule [fire]") ? (14, 505)
                : key.Contains("errtel capsule [water]") ? (14, 506)
                : key.Contains("errtel capsule [earth]") ? (14, 507)
                : key.Contains("errtel capsule [wind]") ? (14, 508)
                : key.Contains("errtel capsule [darkness]") ? (14, 509)
                : key.Contains("ruud") ? (14, 285)
                : key.Contains("pentagram") ? (14, 286)
                : key.Contains("mastery") ? (14, 283)
                : key.Contains("ancient") ? (14, 11)
                : key.Contains("wing") ? (13, 53)
                : key.Contains("vip") ? (14, 85)
                : (14, 13);

            // Looks for Items/<section>/<index>.png, then .webp, e.g. (14, 53) gives folder "14"
            // and file "53.png"; invariant culture keeps the folder name in plain digits.
            var localCustomItem = GetCustomLauncherImagePath("Items", itemRef.Section.ToString(System.Globalization.CultureInfo.InvariantCulture), $"{itemRef.Index}.png");
            if (File.Exists(localCustomItem))
                return localCustomItem;

            localCustomItem = GetCustomLauncherImagePath("Items", itemRef.Section.ToString(System.Globalization.CultureInfo.InvariantCulture), $"{itemRef.Index}.webp");
            if (File.Exists(localCustomItem))
                return localCustomItem;

            // With no custom file, the section and index build the resource image URL.
            return GetResourceItemImageUrl(itemRef.Section, itemRef.Index);
        }

        /// <summary>
        /// The reward name is ignored; every reward shares the same fallback image.
        /// </summary>
        private static string GetRewardFallbackIconUrl(string rewardName)
        {
            return FallbackItemImageUrl;
        }
    }
}
