using SkiaSharp;

namespace DormeTia.Core.Crop;

public static class CropCalculator
{
    /// <summary>
    /// Maps a rectangle given on the image scaled to scaledWidth × scaledHeight to the full image's
    /// pixels, kept inside the image and at least one pixel wide and high.
    /// </summary>
    public static SKRectI GetCropRectangle(int imageWidth, int imageHeight, double scaledWidth, double scaledHeight,
        double startX, double startY, double cropWidth, double cropHeight)
    {
        var factorX = imageWidth / scaledWidth;
        var factorY = imageHeight / scaledHeight;

        var left = Math.Clamp((int)Math.Round(startX * factorX), 0, imageWidth - 1);
        var top = Math.Clamp((int)Math.Round(startY * factorY), 0, imageHeight - 1);
        var right = Math.Clamp((int)Math.Round((startX + cropWidth) * factorX), left + 1, imageWidth);
        var bottom = Math.Clamp((int)Math.Round((startY + cropHeight) * factorY), top + 1, imageHeight);

        return new SKRectI(left, top, right, bottom);
    }

    public static double GetAspectRatio(int width, int height) => (double)width / height;

    public static bool IsSameAspectRatio(double first, double second) => Math.Abs(first - second) < 0.01;

    /// <summary>
    /// The largest rectangle of the target ratio inside the image, placed at the pin.
    /// </summary>
    public static SKRectI GetAspectCropRect(int width, int height, double sourceAspectRatio,
        double targetAspectRatio, CropPin pin)
    {
        var cropWidth = sourceAspectRatio > targetAspectRatio
            ? Math.Clamp((int)Math.Round(height * targetAspectRatio), 1, width)
            : width;
        var cropHeight = sourceAspectRatio > targetAspectRatio
            ? height
            : Math.Clamp((int)Math.Round(width / targetAspectRatio), 1, height);

        var left = pin switch
        {
            CropPin.TopLeft or CropPin.Left or CropPin.BottomLeft => 0,
            CropPin.TopRight or CropPin.Right or CropPin.BottomRight => width - cropWidth,
            _ => (width - cropWidth) / 2
        };
        var top = pin switch
        {
            CropPin.TopLeft or CropPin.Top or CropPin.TopRight => 0,
            CropPin.BottomLeft or CropPin.Bottom or CropPin.BottomRight => height - cropHeight,
            _ => (height - cropHeight) / 2
        };

        return new SKRectI(left, top, left + cropWidth, top + cropHeight);
    }
}
