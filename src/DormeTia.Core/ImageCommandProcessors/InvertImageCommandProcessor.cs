/*
 * Inverts an image in place by drawing white over its own bitmap with Difference blending, so each
 * colour channel becomes 255 minus its value, e.g. 200 becomes 55; no new bitmap is created.
 */
using DormeTia.Core.ImageCommands;
using SkiaSharp;

namespace DormeTia.Core.ImageCommandProcessors;

public class InvertImageCommandProcessor : ICommandProcessor<InvertImageCommand>
{
    public DnsImage Process(InvertImageCommand imageCommand)
    {
        var image = imageCommand.DnsImage.Mat;

        using var canvas = new SKCanvas(image);
        using var paint = new SKPaint
        {
            Color = SKColors.White,
            BlendMode = SKBlendMode.Difference
        };

        canvas.DrawRect(0, 0, image.Width, image.Height, paint);

        return imageCommand.DnsImage;
    }
}
