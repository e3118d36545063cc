using DormeTia.Core.ImageCommands;
using SkiaSharp;

namespace DormeTia.Core.ImageCommandProcessors;

/// <summary>
/// Inverts against white, shifts each channel by a fixed offset, then multiplies a half-transparent
/// warm tint over the result; the original bitmap is replaced, and the returned image is the same
/// instance as the input.
/// </summary>
public class CreateRa4NegativeCommandProcessor : ICommandProcessor<CreateRa4NegativeCommand>
{
    public DnsImage Process(CreateRa4NegativeCommand command)
    {
        var image = command.DnsImage.Mat;

        // First, invert against a white base
        using (var canvas = new SKCanvas(image))
        {
            using var paint = new SKPaint
            {
                Color = SKColors.White,
                BlendMode = SKBlendMode.Difference
            };
            canvas.DrawRect(0, 0, image.Width, image.Height, paint);
        }

        // Create a new bitmap with color matrix for the channel offsets
        var shiftedImage = new SKBitmap(image.Width, image.Height);
        using (var canvas = new SKCanvas(shiftedImage))
        {
            using var paint = new SKPaint();
            // Color matrix for per-channel offsets
            paint.ColorFilter = SKColorFilter.CreateColorMatrix(new float[]
            {
                1.0f, 0, 0, 0, -0.2f, // Red channel
                0, 1.0f, 0, 0, -0.15f, // Green channel
                0, 0, 1.0f, 0, 0.05f, // Blue channel
                0, 0, 0, 1.0f, 0.0f // Alpha channel
            });

            // The matrix offsets are in the 0..1 range, so -0.2 takes about 51 off every red value
            // and 0.05 adds about 13 to blue, clamping at 0 and 255.
            canvas.DrawBitmap(image, 0, 0, paint);
        }

        // Replace the original image with the adjusted one
        command.DnsImage.ReplaceMat(shiftedImage);

        // Define colours
        var tint = SKColor.Parse("#C08040").WithAlpha(128);

        // Apply golden tones
        using (var canvas = new SKCanvas(command.DnsImage.Mat))
        {
            using var paint = new SKPaint
            {
                Color = tint,
            };
            // Multiply can only darken: at alpha 128 each channel moves about halfway toward its
            // product with the tint.
            paint.BlendMode = SKBlendMode.Multiply;
            canvas.DrawRect(0, 0, command.DnsImage.Width, command.DnsImage.Height, paint);
        }

        return command.DnsImage;
    }
}
