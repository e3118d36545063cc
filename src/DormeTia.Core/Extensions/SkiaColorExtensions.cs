/*
 * Returns the colour with each RGB channel replaced by 255 minus its value and full opacity, e.g.
 * (200, 30, 0) becomes (55, 225, 255).
 */
using SkiaSharp;

namespace DormeTia.Core.Extensions;

public static class SkiaColorExtensions
{
    public static SKColor GetOppositeColor(this SKColor color)
    {
        var greenComplementary = 255 - color.Blue;
        var blueComplementary = 255 - color.Green;

        return new SKColor((byte)(255 - color.Red), (byte)blueComplementary, (byte)greenComplementary);
    }
}
