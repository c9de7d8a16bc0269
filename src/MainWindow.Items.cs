using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CalvoTia;

public partial class MainWindow
{
    /// <summary>
    /// Equipment cells are 32 px with a 4 px gap, so a cell starts every 36 px on the canvas.
    /// </summary>
    private const double EquipmentCellStep = InventoryGridCellSize + 4d;

    /// <summary>
    /// Last inventory and vault reading, kept so the inventory window opens with what the account
    /// page shows. The lists are replaced, never cleared, so an open window keeps its own copy.
    /// </summary>
    private List<InventoryVaultCharacterViewModel> currentInventoryCharacters = new();
    private List<InventoryVaultSlotViewModel> currentWarehouseSlots = new();
    private int currentWarehouseMoney;
    private bool currentWarehouseAvailable;

    private async Task RefreshInventoryVaultData()
    {
        // A failure here is only logged, so the rest of the account page stays filled.
        try
        {
            var inventory = await LauncherApiGet<LauncherInventoryResponse>("inventory");
            var warehouse = await LauncherApiGet<LauncherWarehouseResponse>("warehouse");

            var characters = new List<InventoryVaultCharacterViewModel>();
            foreach (var inventoryCharacter in inventory?.Characters ?? new List<LauncherInventoryCharacter>())
            {
                var character = new InventoryVaultCharacterViewModel { Name = inventoryCharacter.Name ?? "" };
                foreach (var slot in inventoryCharacter.Slots ?? new List<LauncherEquipmentSlot>())
                {
                    character.Slots.Add(ToInventoryVaultSlot(slot, "Inv"));
                }
                characters.Add(character);
            }

            var vault = warehouse?.Warehouse;
            currentInventoryCharacters = characters;
            currentWarehouseSlots = (vault?.Slots ?? new List<LauncherEquipmentSlot>())
                .Select(s => ToInventoryVaultSlot(s, "Bau"))
                .ToList();
            currentWarehouseMoney = vault?.Money ?? 0;
            currentWarehouseAvailable = vault?.Available == true;

            // Same texts and sizing as the inventory window, counting only the non-empty slots.
            var visibleWarehouseSlots = currentWarehouseSlots.Where(s => !s.IsEmpty).ToList();
            icAccountPageWarehouse.ItemsSource = visibleWarehouseSlots;
            ApplyInventoryCanvasSize(icAccountPageWarehouse, visibleWarehouseSlots);
            lblAccountPageWarehouseInfo.Text = currentWarehouseAvailable
                ? $"Zen no bau: {currentWarehouseMoney:N0}  |  Itens: {visibleWarehouseSlots.Count}"
                : "Bau indisponivel ou tabela nao localizada.";

            comboInlineCharacters.ItemsSource = characters;
            if (characters.Count > 0)
            {
                // The preview combo takes the inventory characters, so picking one there shows its
                // inventory; it keeps the account's characters when the inventory does not load.
                var selectedIndex = FindInventoryCharacterIndex(characters, selectedAccountPageCharacterName);
                comboInlineCharacters.SelectedIndex = selectedIndex;
                comboAccountPageCharacterPreview.ItemsSource = characters;
                comboAccountPageCharacterPreview.SelectedIndex = selectedIndex;
            }
            else
            {
                icAccountPageInventory.ItemsSource = null;
                lblAccountPageInventoryCount.Text = "";
            }
        }
        catch (Exception ex)
        {
            Log("RefreshInventoryVaultData erro: " + ex.Message);
        }
    }

    private static BitmapSource? CreateItemBitmap(string? url, string? fallbackUrls)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return null;
        }

        // The URL is tried first, then each '|'-separated fallback in order; the first bitmap
        // that loads is cached under its own address and returned.
        var candidates = new[] { url }
            .Concat((fallbackUrls ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
        foreach (var candidate in candidates)
        {
            if (itemBitmapCache.TryGetValue(candidate, out var cached))
            {
                return cached;
            }

            var bitmap = File.Exists(candidate) ? CreateLocalBitmap(candidate) : CreateRemoteBitmap(candidate);
            if (bitmap != null)
            {
                itemBitmapCache[candidate] = bitmap;
                return bitmap;
            }
        }

        return null;
    }

    private static BitmapSource? CreateRemoteBitmap(string? url) => InventoryVaultWindow.CreateRemoteBitmap(url);

    private static BitmapSource CreateLocalBitmap(string path)
    {
        // ImageSharp decodes both .png and .webp, which the WPF decoder may not read.
        using var image = SixLabors.ImageSharp.Image.Load<SixLabors.ImageSharp.PixelFormats.Bgra32>(path);
        var stride = image.Width * 4;
        var pixels = new byte[stride * image.Height];
        image.CopyPixelDataTo(pixels);
        var bitmap = BitmapSource.Create(image.Width, image.Height, 96, 96, PixelFormats.Bgra32, null, pixels, stride);
        bitmap.Freeze();
        return bitmap;
    }

    private BitmapSource? CreateCharacterIconBitmap(LauncherCharacter character)
    {
        var path = GetCustomLauncherImagePath("Classes", $"{character.ClassId}.png");
        return File.Exists(path) ? CreateLocalBitmap(path) : null;
    }

    private static (int Section, int Index)? GetCorrectedItemId(LauncherEquipmentSlot? slot)
    {
        return slot?.Section is int section && slot.Index is int index ? (section, index) : null;
    }

    private static string GetCorrectedItemDisplayName(LauncherEquipmentSlot slot)
    {
        var itemId = GetCorrectedItemId(slot);
        var idText = itemId.HasValue ? $"{itemId.Value.Section}/{itemId.Value.Index}" : "";
        return SafeText(slot.DisplayName, SafeText(slot.Name, idText));
    }

    // No item catalog ships with the launcher, so every item takes a single cell.
    private static (int Width, int Height) GetItemGridSize((int Section, int Index)? itemId) => (1, 1);

    private static IEnumerable<int> GetAlternateItemIconIndexes(int section, int alternateIndex, int rawIndex)
    {
        // alternateIndex is the slot's own index and rawIndex the corrected one; the slot's index
        // is only worth another try when the two differ.
        return alternateIndex != rawIndex ? new[] { alternateIndex } : Array.Empty<int>();
    }

    private static bool IsLikelyRealItem(LauncherEquipmentSlot slot, string key)
    {
        return !slot.Empty &&
               (GetCorrectedItemId(slot) != null ||
                !string.IsNullOrWhiteSpace(slot.DisplayName) ||
                !string.IsNullOrWhiteSpace(slot.Name));
    }

    private static bool IsPreferredItemImageUrl(string url) => InventoryVaultWindow.IsItemImageUrl(url);

    private static double GetEquipmentCanvasLeft(string key) => GetEquipmentCell(key).Column * EquipmentCellStep;

    private static double GetEquipmentCanvasTop(string key) => GetEquipmentCell(key).Row * EquipmentCellStep;

    private static double GetEquipmentCanvasWidth(string key) => InventoryGridCellSize;

    private static double GetEquipmentCanvasHeight(string key) => InventoryGridCellSize;

    private static (int Column, int Row) GetEquipmentCell(string key)
    {
        // A 5 x 3 paper doll: pet, helm and wings on top; weapons either side of pendant and
        // armor; gloves, rings, pants and boots below. It ends at 176 x 104, inside the 220 x 200
        // equipment canvas.
        return key switch
        {
            "pet" => (0, 0),
            "helm" => (2, 0),
            "wings" => (4, 0),
            "right_hand" => (0, 1),
            "pendant" => (1, 1),
            "armor" => (2, 1),
            "left_hand" => (4, 1),
            "gloves" => (0, 2),
            "ring_left" => (1, 2),
            "pants" => (2, 2),
            "ring_right" => (3, 2),
            "boots" => (4, 2),
            _ => (0, 3)
        };
    }

    private static string GetCustomLauncherImagePath(params string[] parts)
    {
        return Path.Combine(
            new[] { AppDomain.CurrentDomain.BaseDirectory, "Data", "Custom", "Launcher" }.Concat(parts).ToArray());
    }

    private static string? GetLocalLauncherImagePath(string url)
    {
        // {ItemImageBaseUrl}/14/13.webp maps to Data/Custom/Launcher/Items/14/13.png, or .webp
        // when there is no PNG.
        const string marker = "/resources/images/items/";
        var start = url.IndexOf(marker, StringComparison.OrdinalIgnoreCase);
        if (start < 0)
        {
            return null;
        }

        var relativePath = url[(start + marker.Length)..].Replace('/', Path.DirectorySeparatorChar);
        foreach (var extension in new[] { ".png", ".webp" })
        {
            var path = GetCustomLauncherImagePath("Items", Path.ChangeExtension(relativePath, extension));
            if (File.Exists(path))
            {
                return path;
            }
        }

        return null;
    }

    private static int GetCharacterTotalLevel(LauncherCharacter character)
    {
        // The server's total is used when it sends one; otherwise normal plus master level.
        return character.TotalLevel > 0 ? character.TotalLevel : character.Level + character.MasterLevel;
    }

    private static string FormatCharacterLevel(LauncherCharacter character)
    {
        return $"LV Normal {character.Level}  Master {character.MasterLevel}";
    }
}
