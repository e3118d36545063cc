using DormeTia.Core.ImageCommands;
using SkiaSharp;

namespace DormeTia.Core.ImageCommandProcessors;

public class ContrastCommandProcessor : ICommandProcessor<ContrastCommand>
{
    /// <summary>
    /// Contrast scales each channel around mid-grey, from flat grey at -100 to twice the spread at
    /// 100; brightness adds up to 100 levels either way.
    /// </summary>
    public DnsImage Process(ContrastCommand command)
    {
        var bitmap = command.DnsImage.Mat;
        var result = new SKBitmap(bitmap.Width, bitmap.Height);

        var scale = (100 + command.Contrast) / 100f;
        var offset = 0.5f * (1 - scale) + command.Brightness / 255f;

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
