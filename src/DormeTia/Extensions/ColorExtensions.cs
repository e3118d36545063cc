using Avalonia.Media;
using SkiaSharp;

namespace DormeTia.Extensions;

public static class ColorExtensions
{
    /// <summary>
    /// The same colour, channel for channel, alpha included.
    /// </summary>
    public static SKColor ToSkColor(this Color color) => new(color.R, color.G, color.B, color.A);
}
