/*
 * Converts an image to grey by drawing it into a new bitmap through a colour matrix that sets red,
 * green and blue each to 0.21 R + 0.72 G + 0.07 B while keeping alpha, then swaps that bitmap into
 * the image; pure red 255 becomes about 54 in every channel.
 */
using DormeTia.Core.ImageCommands;
using SkiaSharp;

namespace DormeTia.Core.ImageCommandProcessors;

public class DesaturateCommandProcessor : ICommandProcessor<DesaturateImageCommand>
{
    public DnsImage Process(DesaturateImageCommand imageCommand)
    {
        var sourceBitmap = imageCommand.DnsImage.Mat;
        var resultBitmap = new SKBitmap(sourceBitmap.Width, sourceBitmap.Height, false);
        using (var canvas = new SKCanvas(resultBitmap))
        {
            using var paint = new SKPaint();
            paint.ColorFilter = SKColorFilter.CreateColorMatrix(new float[]
            {
                0.21f, 0.72f, 0.07f, 0, 0,
                0.21f, 0.72f, 0.07f, 0, 0,
                0.21f, 0.72f, 0.07f, 0, 0,
                0, 0, 0, 1, 0
            });

            canvas.DrawBitmap(sourceBitmap, 0, 0, paint);
        }

        imageCommand.DnsImage.ReplaceMat(resultBitmap);
        
        return imageCommand.DnsImage;
    }
}
