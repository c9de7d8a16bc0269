using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;

namespace CalvoTia;

/// <summary>
/// Client-side map overviews, read from the client's
/// Data\Interface\GFx\NaviMap\NavimapNN.OZP files.
/// </summary>
internal static class NaviMapThumbnails
{
    private static readonly Dictionary<int, NaviMapThumb?> Cache = new();

    /// <summary>The map's overview, cut to a square around its visible
    /// content. Results, misses included, are cached per map. Null when
    /// the file is missing or cannot be read.</summary>
    public static NaviMapThumb? Get(string clientDirectory, int map)
    {
        // A cached null is returned as well, so a missing or broken file is read only once per
        // map.
        if (Cache.TryGetValue(map, out var cached))
            return cached;

        NaviMapThumb? thumb;
        // Any read or decode error is swallowed and cached as a miss.
        try
        {
            thumb = Load(clientDirectory, map);
        }
        catch
        {
            thumb = null;
        }

        Cache[map] = thumb;
        return thumb;
    }

    private static NaviMapThumb? Load(string clientDirectory, int map)
    {
        const int NaviMapTextureInfoOffset = 4;

        // Files are numbered one above the map id (map 0 reads Navimap01), except map 77, which
        // keeps its own number.
        if (map != 77)
            map++;

        var path = Path.Combine(
            clientDirectory,
            "Data",
            "Interface",
            "GFx",
            "NaviMap",
            $"Navimap{map:00}.OZP");
        if (!File.Exists(path))
            return null;

        // OZP files store the PNG after a four-byte header.
        var bytes = File.ReadAllBytes(path);
        // Anything this short cannot hold a header plus an image, so it is treated as absent.
        if (bytes.Length <= 8)
            return null;

        using var stream = new MemoryStream(
            bytes,
            NaviMapTextureInfoOffset,
            bytes.Length - NaviMapTextureInfoOffset);
        var decoder = new PngBitmapDecoder(
            stream,
            BitmapCreateOptions.None,
            BitmapCacheOption.OnLoad);
        // Bgra32 fixes four bytes per pixel with alpha at offset 3, which the scan and the row
        // copy below rely on.
        var source = new FormatConvertedBitmap(
            decoder.Frames[0],
            System.Windows.Media.PixelFormats.Bgra32,
            null,
            0);
        var width = source.PixelWidth;
        var height = source.PixelHeight;
        var pixels = new byte[width * height * 4];
        source.CopyPixels(pixels, width * 4, 0);

        // Visible content bounds (alpha cutout).
        var minX = width;
        // With maxX starting at -1, it stays negative only when no pixel passed the alpha test.
        var maxX = -1;
        var minY = height;
        var maxY = -1;
        for (var y = 0; y < height; y++)
        for (var x = 0; x < width; x++)
            if (pixels[(y * width + x) * 4 + 3] > 40)
            {
                minX = Math.Min(minX, x);
                maxX = Math.Max(maxX, x);
                minY = Math.Min(minY, y);
                maxY = Math.Max(maxY, y);
            }

        if (maxX < 0)
            return null;

        // Square around the content's extent (plus margin), clamped to the image.
        var size = Math.Min(Math.Max(maxX - minX, maxY - minY) + 16,
            Math.Min(width, height));
        // Clamping keeps the square inside the image; size never exceeds the shorter side, so the
        // range is never negative. Example: content 100..300 across width 512 gives size 216 and
        // left 92.
        var left = Math.Clamp((minX + maxX) / 2 - size / 2, 0, width - size);
        var top = Math.Clamp((minY + maxY) / 2 - size / 2, 0, height - size);

        var square = new byte[size * size * 4];
        for (var row = 0; row < size; row++)
            System.Buffer.BlockCopy(
                pixels, ((top + row) * width + left) * 4,
                square, row * size * 4, size * 4);

        var image = BitmapSource.Create(size, size, 96, 96,
            System.Windows.Media.PixelFormats.Bgra32, null, square, size * 4);
        // Frozen so the bitmap can be cached and used from any thread.
        image.Freeze();

        // Scale example: a 512px-wide overview gives 2.0.
        return new NaviMapThumb
        {
            Image = image,
            Left = left,
            Top = top,
            Scale = width / 256.0,
        };
    }
}

/// <summary>A cut-out square of one NavimapNN.OZP overview. Left/Top are
/// the square's origin inside the full image.</summary>
internal sealed class NaviMapThumb
{
    /// <summary>
    /// Always set by the loader; null! only silences the nullable warning.
    /// </summary>
    public BitmapSource Image { get; init; } = null!;
    public int Left { get; init; }
    public int Top { get; init; }
    // Image width relative to a 256px canvas.
    public double Scale { get; init; } = 2.0;
}
