/*
 * Rotates an image by an angle in degrees into a new bitmap sized to the rotated bounding box,
 * e.g. 1000 by 1000 at 45 degrees becomes 1414 by 1414.
 */
using DormeTia.Core.ImageCommands;
using SkiaSharp;

namespace DormeTia.Core.ImageCommandProcessors;

public class RotateImageCommandProcessor : ICommandProcessor<RotateImageCommand>
{
    public DnsImage Process(RotateImageCommand command)
    {
        var image = command.DnsImage.Mat;

        var angle = command.RotationAngle;

        var radians = Math.PI * angle / 180.0;
        var sin = Math.Abs(Math.Sin(radians));
        var cos = Math.Abs(Math.Cos(radians));

        var newWidth = (int)(image.Width * cos + image.Height * sin);
        var newHeight = (int)(image.Width * sin + image.Height * cos);

        var rotatedBitmap = new SKBitmap(newWidth, newHeight);

        using (var canvas = new SKCanvas(rotatedBitmap))
        {
            canvas.Clear();

            // Moving the origin to the new centre, rotating, and then shifting back by half the
            // source size places the source centre on the new centre; the cleared corners stay
            // transparent.
            canvas.Translate(newWidth / 2f, newHeight / 2f);
            canvas.RotateDegrees(angle);
            canvas.Translate(-image.Width / 2f, -image.Height / 2f);

            canvas.DrawBitmap(image, 0, 0, null);
        }

        command.DnsImage.ReplaceMat(rotatedBitmap);

        return command.DnsImage;
    }
}
