using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using SkiaSharp;

namespace DormeTia.Extensions;

public static class SkBitmapExtensions
{
    /// <summary>
    /// The returned bitmap holds its own copy of the pixels, so the SKBitmap may be disposed right
    /// after. Pixels that are not BGRA with premultiplied alpha are converted first.
    /// </summary>
    public static Bitmap ToAvaloniaBitmap(this SKBitmap bitmap)
    {
        if (bitmap.ColorType == SKColorType.Bgra8888 && bitmap.AlphaType == SKAlphaType.Premul)
        {
            return CopyToAvaloniaBitmap(bitmap);
        }

        var info = new SKImageInfo(bitmap.Width, bitmap.Height, SKColorType.Bgra8888, SKAlphaType.Premul);
        using var converted = new SKBitmap(info);
        using var source = bitmap.PeekPixels();
        if (source is null || !source.ReadPixels(info, converted.GetPixels(), converted.RowBytes))
        {
            throw new InvalidOperationException(
                $"Cannot convert a {bitmap.ColorType}/{bitmap.AlphaType} bitmap to Bgra8888/Premul.");
        }

        return CopyToAvaloniaBitmap(converted);
    }

    public static Task<Bitmap> ToAvaloniaBitmapAsync(this SKBitmap bitmap) => Task.Run(() => bitmap.ToAvaloniaBitmap());

    /// <summary>
    /// Avalonia copies the pixels behind the pointer into the new bitmap.
    /// </summary>
    private static Bitmap CopyToAvaloniaBitmap(SKBitmap bgraPremul) =>
        new(PixelFormat.Bgra8888, AlphaFormat.Premul, bgraPremul.GetPixels(),
            new PixelSize(bgraPremul.Width, bgraPremul.Height), new Vector(96, 96), bgraPremul.RowBytes);
}
