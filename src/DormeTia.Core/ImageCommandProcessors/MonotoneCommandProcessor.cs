/*
 * Tints an image by first making it grey with the same weights as DesaturateCommandProcessor, then
 * painting the command's colour over the whole bitmap with Screen blending, and finally swapping
 * the result into the image.
 */
using DormeTia.Core.ImageCommands;
using SkiaSharp;

namespace DormeTia.Core.ImageCommandProcessors;

public class MonotoneCommandProcessor : ICommandProcessor<MonotoneImageCommand>
{
    public DnsImage Process(MonotoneImageCommand command)
    {
        var sourceBitmap = command.DnsImage.Mat;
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

        // Screen gives 1 - (1 - grey)(1 - colour), so black areas take on the colour and white
        // stays white: with a colour red of 200, grey 0 gives 200 and grey 255 gives 255.
        using (var canvas = new SKCanvas(resultBitmap))
        {
            using var colorPaint = new SKPaint();
            colorPaint.Color = command.Colour;
            colorPaint.BlendMode = SKBlendMode.Screen;
            canvas.DrawRect(0, 0, resultBitmap.Width, resultBitmap.Height, colorPaint);

        }

        command.DnsImage.ReplaceMat(resultBitmap);
        
        return command.DnsImage;
    }
}
