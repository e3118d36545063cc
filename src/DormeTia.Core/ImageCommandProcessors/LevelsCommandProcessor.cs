/*
 * Stretches an image's tones between a black point and a white point given as percentages, by
 * drawing it through a scale-and-offset colour matrix into a new bitmap that replaces the old one.
 */
using DormeTia.Core.ImageCommands;
using SkiaSharp;

namespace DormeTia.Core.ImageCommandProcessors;

public class LevelsCommandProcessor : ICommandProcessor<LevelsCommand>
{
    public DnsImage Process(LevelsCommand command)
    {
        var bitmap = command.DnsImage.Mat;
        var result = new SKBitmap(bitmap.Width, bitmap.Height);

        var blackPoint = (float)(command.BlackAmount / 100.0);
        var span = (float)(command.WhiteAmount / 100.0) - blackPoint;

        // Keeps the division below finite: a span under 0.001 either way becomes +0.001, while a
        // larger negative span, with white below black, is kept and inverts the tones.
        if (Math.Abs(span) < 0.001f)
        {
            span = 0.001f;
        }

        // Black 10 and white 90 give a span of 0.8, a scale of 1.25 and an offset of -0.125, so
        // 0.1 maps to 0 and 0.9 maps to 1.
        float scale = 1.0f / span;
        float offset = -blackPoint * scale;
        using (var canvas = new SKCanvas(result))
        {
            using var paint = new SKPaint
            {
                ColorFilter = SKColorFilter.CreateColorMatrix(new float[]
                {
                    scale, 0, 0, 0, offset,
                    0, scale, 0, 0, offset,
                    0, 0, scale, 0, offset,
                    0, 0, 0, 1, 0
                })
            }; 
            canvas.DrawBitmap(bitmap, 0, 0, paint);
        }

        command.DnsImage.ReplaceMat(result);

        return command.DnsImage;

    }
}
