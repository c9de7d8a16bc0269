using System.Windows;
using System.Windows.Media.Imaging;

namespace CalvoTia;

public partial class MainWindow
{
    private static BitmapSource? CreateItemBitmap(string? url, string? fallbackUrls) => null;

    private static BitmapSource? CreateRemoteBitmap(string? url) => null;

    private static BitmapSource CreateLocalPngBitmap(string path) => null!;

    private BitmapSource? CreateCharacterIconBitmap(LauncherCharacter character) => null;

    private static (int Section, int Index)? GetCorrectedItemId(LauncherEquipmentSlot? slot) => null;

    private static string GetCorrectedItemDisplayName(LauncherEquipmentSlot slot) => "";

    private static (int Width, int Height) GetItemGridSize((int Section, int Index)? itemId) => (1, 1);

    private static IEnumerable<int> GetAlternateItemIconIndexes(int section, int alternateIndex, int rawIndex) => Array.Empty<int>();

    private static bool IsLikelyRealItem(LauncherEquipmentSlot slot, string key) => false;

    private static bool IsPreferredItemImageUrl(string url) => false;

    private static double GetEquipmentCanvasLeft(string key) => 0;

    private static double GetEquipmentCanvasTop(string key) => 0;

    private static double GetEquipmentCanvasWidth(string key) => 32;

    private static double GetEquipmentCanvasHeight(string key) => 32;

    private static string GetCustomLauncherImagePath(params string[] parts) => "";

    private static string? GetLocalLauncherImagePath(string url) => null;

    private static int GetCharacterTotalLevel(LauncherCharacter character) => 0;

    private static string FormatCharacterLevel(LauncherCharacter character) => "";
}
