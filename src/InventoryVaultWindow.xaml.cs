/*
 * Shows one account's characters and warehouse as item panels and loads each item icon, with
 * cleanup of its light background. The constructor fills the warehouse list and selects the first
 * character, and Character_SelectionChanged then swaps the character list; both drop empty slots
 * and size their panel with ApplyInventoryCanvasSize. An icon that fails to load is retried from
 * the '|'-separated addresses in its Tag through CreateRemoteBitmap. Loaded, TargetUpdated and a
 * successful retry each queue CleanItemImageBackground, which uses a per-image attached flag so
 * each new source is flood-filled to transparency at most once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.IO;
using System.Net.Http;
using System.Windows.Media.Imaging;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Image = System.Windows.Controls.Image;

namespace CalvoTia
{
    public partial class InventoryVaultWindow : Window
    {
        private readonly IReadOnlyList<InventoryVaultCharacterViewModel> characters;
        private static readonly HttpClient ImageHttpClient = new();
        /// <summary>
        /// Attached bool on each icon Image: true once CleanItemImageBackground has handled the
        /// current source. It is reset to false whenever a new source arrives, so later queued
        /// cleanups run again for that source.
        /// </summary>
        private static readonly DependencyProperty ItemImageBackgroundCleanedProperty =
            DependencyProperty.RegisterAttached(
                "ItemImageBackgroundCleaned",
                typeof(bool),
                typeof(InventoryVaultWindow),
                new PropertyMetadata(false));

        public InventoryVaultWindow(
            string account,
            IReadOnlyList<InventoryVaultCharacterViewModel> characters,
            IReadOnlyList<InventoryVaultSlotViewModel> warehouseSlots,
            int warehouseMoney,
            bool warehouseAvailable)
        {
            InitializeComponent();
            this.characters = characters;
            lblAccount.Text = "Conta: " + account;
            comboCharacters.ItemsSource = characters;
            // Empty slots are dropped, so the item count and the panel height only reflect
            // occupied slots.
            var visibleWarehouseSlots = warehouseSlots.Where(s => !s.IsEmpty).ToList();
            icWarehouse.ItemsSource = visibleWarehouseSlots;
            ApplyInventoryCanvasSize(icWarehouse, visibleWarehouseSlots);
            lblWarehouseInfo.Text = warehouseAvailable
                ? $"Zen no bau: {warehouseMoney:N0}  |  Itens: {visibleWarehouseSlots.Count}"
                : "Bau indisponivel ou tabela nao localizada.";
            // With no characters nothing is selected and the inventory list keeps no items source.
            if (characters.Count > 0)
                comboCharacters.SelectedIndex = 0;
        }

        private void Character_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            if (comboCharacters.SelectedItem is not InventoryVaultCharacterViewModel character)
                return;
            var visibleSlots = character.Slots.Where(s => !s.IsEmpty).ToList();
            icInventory.ItemsSource = visibleSlots;
            ApplyInventoryCanvasSize(icInventory, visibleSlots);
            lblInventoryCount.Text = $"Itens exibidos: {visibleSlots.Count}";
        }

        /// <summary>
        /// Width is fixed at 8 cells of 32; height reaches the lowest slot bottom and is never
        /// below 8 cells. For example, a slot with CanvasTop 320 and CanvasHeight 64 gives 384. An
        /// empty list gives 128, which is raised to 256.
        /// </summary>
        private static void ApplyInventoryCanvasSize(ItemsControl control, IReadOnlyList<InventoryVaultSlotViewModel> slots)
        {
            const double width = 8 * 32d;
            var height = slots.Count == 0 ? 4 * 32d : slots.Max(s => s.CanvasTop + Math.Max(32d, s.CanvasHeight));
            control.Width = width;
            control.Height = Math.Max(8 * 32d, height);
        }

        /// <summary>
        /// Returns a frozen bitmap, or null for a blank address or any failure, because it runs
        /// inside Task.Run and its result is used on the UI thread.
        /// </summary>
        internal static BitmapSource? CreateRemoteBitmap(string? url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return null;

            try
            {
                var uri = new Uri(url, UriKind.Absolute);
                // File addresses are read from disk. Other addresses are downloaded synchronously,
                // which blocks the calling thread.
                byte[] data = uri.IsFile
                    ? File.ReadAllBytes(uri.LocalPath)
                    : ImageHttpClient.GetByteArrayAsync(uri).GetAwaiter().GetResult();

                // Item icon addresses go through the ImageSharp decoder and backdrop removal
                // first. If that yields nothing, the plain WPF decoder below is used instead.
                if (IsItemImageUrl(url))
                {
                    var decodedSource = DecodeItemImage(data);
                    if (decodedSource != null)
                        return decodedSource;
                }

                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.StreamSource = new MemoryStream(data);
                // OnLoad decodes the whole stream during EndInit, so the bitmap no longer depends
                // on the MemoryStream and can be frozen.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                bitmap.EndInit();
                bitmap.Freeze();
                return bitmap;
            }
            catch
            {
                return null;
            }
        }

        internal static bool IsItemImageUrl(string url)
        {
            return url.Contains("/resources/images/items/", StringComparison.OrdinalIgnoreCase) ||
                   url.Contains("/tortelix/item/image/", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Icons above 512 pixels on either side are rejected with null, so the caller falls back
        /// to the WPF decoder.
        /// </summary>
        private static BitmapSource? DecodeItemImage(byte[] bytes)
        {
            try
            {
                using var image = SixLabors.ImageSharp.Image.Load<Rgba32>(bytes);
                var width = image.Width;
                var height = image.Height;
                if (width <= 0 || height <= 0 || width > 512 || height > 512)
                    return null;

                var stride = width * 4;
                var pixels = new byte[stride * height];
                image.ProcessPixelRows(accessor =>
                {
                    for (var y = 0; y < height; y++)
                    {
                        var row = accessor.GetRowSpan(y);
                        var rowOffset = y * stride;
                        for (var x = 0; x < width; x++)
                        {
                            var pixel = row[x];
                            // ImageSharp gives R,G,B,A, while Bgra32 wants B,G,R,A in memory, so
                            // the channels are written in swapped order.
                            var offset = rowOffset + x * 4;
                            pixels[offset] = pixel.B;
                            pixels[offset + 1] = pixel.G;
                            pixels[offset + 2] = pixel.R;
                            pixels[offset + 3] = pixel.A;
                        }
                    }
                });

                var source = BitmapSource.Create(
                    width,
                    height,
                    96,
                    96,
                    PixelFormats.Bgra32,
                    null,
                    pixels,
                    stride);
                source.Freeze();
                // If no backdrop pixel touches the border, the unmodified decoded bitmap is
                // returned.
                return RemoveEdgeWhiteBackdrop(source) ?? source;
            }
            catch
            {
                return null;
            }
        }

        private async void ItemImage_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            if (sender is not Image image)
                return;

            if (image.Tag is string tag)
            {
                // Tag holds the fallback addresses separated by '|'. The first one is tried now
                // and the rest are stored back, so each failure, or an address that gives no
                // bitmap, moves one step down the list.
                var candidates = tag.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                if (candidates.Length > 0)
                {
                    image.Tag = candidates.Length > 1 ? string.Join("|", candidates.Skip(1)) : null;
                    image.SetValue(ItemImageBackgroundCleanedProperty, false);
                    // The download runs off the UI thread; the bitmap comes back frozen.
                    var bitmap = await Task.Run(() => CreateRemoteBitmap(candidates[0]));
                    if (bitmap == null)
                    {
                        // Tag already holds only the remaining addresses, so this call tries the
                        // next one. When none are left, it ends in the cleanup below.
                        ItemImage_ImageFailed(sender, e);
                        return;
                    }
                    image.Source = bitmap;
                    // The cleanup is queued directly here because TargetUpdated is not raised for
                    // a source set in code.
                    image.Dispatcher.BeginInvoke(() => CleanItemImageBackground(image), System.Windows.Threading.DispatcherPriority.Background);
                    return;
                }
            }

            // Unhooking first keeps the null source from raising this handler again.
            image.ImageFailed -= ItemImage_ImageFailed;
            image.Source = null;
        }

        private void ItemImage_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is not Image image)
                return;

            QueueItemImageCleanup(image);
        }

        private void ItemImage_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            if (sender is not Image image)
                return;

            image.SetValue(ItemImageBackgroundCleanedProperty, false);
            QueueItemImageCleanup(image);
        }

        /// <summary>
        /// The cleanup is posted twice, at Background and then at ApplicationIdle. If the source is
        /// not yet a BitmapSource at the first pass, the second pass still catches it; once one
        /// pass runs, the flag makes the other a no-op.
        /// </summary>
        private static void QueueItemImageCleanup(Image image)
        {
            image.Dispatcher.BeginInvoke(
                () => CleanItemImageBackground(image),
                System.Windows.Threading.DispatcherPriority.Background);
            image.Dispatcher.BeginInvoke(
                () => CleanItemImageBackground(image),
                System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        private static void CleanItemImageBackground(Image image)
        {
            if (image.Source is not BitmapSource source)
                return;
            if ((bool)image.GetValue(ItemImageBackgroundCleanedProperty))
                return;

            // The flag is set before the work, and is set even when nothing changes, so a source
            // is processed once. This also keeps the cleaned bitmap, itself a new source, from
            // being processed again.
            image.SetValue(ItemImageBackgroundCleanedProperty, true);
            var cleaned = RemoveEdgeWhiteBackdrop(source);
            if (cleaned != null)
                image.Source = cleaned;
        }

        /// <summary>
        /// Clears the alpha of every backdrop-like pixel connected to the border through other
        /// backdrop-like pixels, using a 4-neighbour breadth-first fill. Light pixels enclosed by
        /// the item stay opaque. Returns null when the image is over 512 pixels or nothing changed,
        /// so callers keep the original.
        /// </summary>
        private static BitmapSource? RemoveEdgeWhiteBackdrop(BitmapSource source)
        {
            var width = source.PixelWidth;
            var height = source.PixelHeight;
            if (width <= 0 || height <= 0 || width > 512 || height > 512)
                return null;

            var formatted = source.Format == PixelFormats.Bgra32
                ? source
                : new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);

            var stride = width * 4;
            var pixels = new byte[stride * height];
            formatted.CopyPixels(pixels, stride, 0);

            // A pixel is marked visited when first tested, whether or not it matches, so no pixel
            // is queued twice.
            var visited = new bool[width * height];
            var queue = new Queue<int>();

            void TryEnqueue(int x, int y)
            {
                var index = y * width + x;
                if (visited[index])
                    return;

                visited[index] = true;
                var offset = index * 4;
                if (IsEdgeBackdropPixel(pixels, offset))
                    queue.Enqueue(index);
            }

            // The top and bottom rows include the corners, so the side columns skip the first and
            // last rows. For a one-row image the side loop does not run.
            for (var x = 0; x < width; x++)
            {
                TryEnqueue(x, 0);
                TryEnqueue(x, height - 1);
            }

            for (var y = 1; y < height - 1; y++)
            {
                TryEnqueue(0, y);
                TryEnqueue(width - 1, y);
            }

            var changed = false;
            while (queue.Count > 0)
            {
                var index = queue.Dequeue();
                var offset = index * 4;
                pixels[offset + 3] = 0;
                changed = true;

                var x = index % width;
                var y = index / width;
                if (x > 0) TryEnqueue(x - 1, y);
                if (x < width - 1) TryEnqueue(x + 1, y);
                if (y > 0) TryEnqueue(x, y - 1);
                if (y < height - 1) TryEnqueue(x, y + 1);
            }

            if (!changed)
                return null;

            var result = new WriteableBitmap(width, height, formatted.DpiX, formatted.DpiY, PixelFormats.Bgra32, null);
            result.WritePixels(new Int32Rect(0, 0, width, height), pixels, stride, 0);
            result.Freeze();
            return result;
        }

        /// <summary>
        /// A pixel counts as backdrop when it is near white or a light grey with little colour
        /// spread. (240,240,240) matches the first test. (200,190,180) matches the second: its max
        /// 200 is at least 188, min 180 is at least 170, and spread 20 is at most 34. Already
        /// transparent pixels never match, so the fill does not cross them.
        /// </summary>
        private static bool IsEdgeBackdropPixel(byte[] pixels, int offset)
        {
            var b = pixels[offset];
            var g = pixels[offset + 1];
            var r = pixels[offset + 2];
            var a = pixels[offset + 3];
            if (a == 0)
                return false;

            var max = Math.Max(r, Math.Max(g, b));
            var min = Math.Min(r, Math.Min(g, b));
            return r >= 235 && g >= 235 && b >= 235 ||
                   max >= 188 && min >= 170 && max - min <= 34;
        }

        private void Close_Click(object sender, RoutedEventArgs e) => Close();
    }

    public sealed class InventoryVaultCharacterViewModel
    {
        public string Name { get; set; } = "";
        public ObservableCollection<InventoryVaultSlotViewModel> Slots { get; } = new();
        /// <summary>
        /// ToString gives the name, which an items control without a template displays for each
        /// entry.
        /// </summary>
        public override string ToString() => Name;
    }

    public sealed class InventoryVaultSlotViewModel
    {
        public int Slot { get; set; }
        public string SlotLabel { get; set; } = "";
        /// <summary>
        /// Slots with this set are left out of both panels and out of the item counts.
        /// </summary>
        public bool IsEmpty { get; set; }
        public string DisplayName { get; set; } = "";
        public string Tooltip { get; set; } = "";
        public ImageSource? IconSource { get; set; }
        public string? FallbackIconSource { get; set; }
        public double CanvasLeft { get; set; }
        public double CanvasTop { get; set; }
        public double CanvasWidth { get; set; } = 32;
        public double CanvasHeight { get; set; } = 32;
        public double IconWidth { get; set; } = 28;
        public double IconHeight { get; set; } = 28;
        public Brush Foreground { get; set; } = Brushes.Gray;
        public Brush BorderBrush { get; set; } = Brushes.Gray;
    }
}
