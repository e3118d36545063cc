using DormeTia.Core.ImageCommands;
using SkiaSharp;

namespace DormeTia.Core.ImageCommandProcessors;

public class AddBorderCommandProcessor : ICommandProcessor<AddBorderCommand>
{
    /// <summary>
    /// Grows the image by a frame of the colour on every side, each side as wide as the percentage
    /// of the image's longer side.
    /// </summary>
    public DnsImage Process(AddBorderCommand command)
    {
        var image = command.DnsImage.Mat;
        var border = (int)Math.Round(Math.Max(image.Width, image.Height) * command.Percentage / 100.0);

        var framedImage = new SKBitmap(image.Width + 2 * border, image.Height + 2 * border);
        using (var canvas = new SKCanvas(framedImage))
        {
            canvas.Clear(command.Colour);
            canvas.DrawBitmap(image, border, border);
        }

        command.DnsImage.ReplaceMat(framedImage);

        return command.DnsImage;
    }
}
