/*
 * Crops an image in place. CropCalculator turns the image size and the command's scaled size,
 * start point and crop size into a pixel rectangle. That region is extracted into a new bitmap,
 * which then replaces the image's own bitmap.
 */
using DormeTia.Core.Crop;
using DormeTia.Core.ImageCommands;
using SkiaSharp;

namespace DormeTia.Core.ImageCommandProcessors;

public class CropImageCommandProcessor : ICommandProcessor<CropImageCommand>
{
    public DnsImage Process(CropImageCommand command)
    {
        var image = command.DnsImage;
        var cropRect = CropCalculator.GetCropRectangle(image.Width, image.Height, command.ScaledWidth,
            command.ScaledHeight, command.StartX, command.StartY, command.CropWidth, command.CropHeight);

        var croppedImage = new SKBitmap(cropRect.Width, cropRect.Height, false);

        image.Mat.ExtractSubset(croppedImage, cropRect);

        image.ReplaceMat(croppedImage);

        return image;
    }
}
