using DormeTia.Core.ImageCommands;
using SkiaSharp;


namespace DormeTia.Core.ImageCommandProcessors;

public class FlipImageCommandProcessor : ICommandProcessor<FlipImageCommand>
{
    /// <summary>
    /// Scaling by -1 mirrors around the origin, so the draw position is negated by the width or
    /// height to bring the mirrored bitmap back into the visible area.
    /// </summary>
    public DnsImage Process(FlipImageCommand command)
    {
        var image = command.DnsImage.Mat;

        var newImage = new SKBitmap(image.Width, image.Height);
        using (var canvas = new SKCanvas(newImage))
        {
            // Clear leaves transparent pixels wherever the draw does not reach.
            canvas.Clear();

            var scaleX = 1f;
            var scaleY = 1f;
            var xCoord = 0;
            var yCoord = 0;

            // this will work through the following cases:
            // a) horizontal only
            // b) horizontal and vertical  
            if (command.FlipType == FlipType.Horizontal || command.FlipType == FlipType.HorizontalAndVertical)
            {
                scaleX = -1;
                xCoord = -image.Width;
            }

            // this will work through the following cases:
            // c) vertical only
            // d) horizontal and vertical
            if (command.FlipType == FlipType.Vertical || command.FlipType == FlipType.HorizontalAndVertical)
            {
                scaleY = -1;
                yCoord = -image.Height;
            }

            canvas.Scale(scaleX, scaleY);
            canvas.DrawBitmap(image, xCoord, yCoord, null);
        }

        command.DnsImage.ReplaceMat(newImage);
        return command.DnsImage;
    }
}
