/*
 * Resizes an image to the requested width and height. When the aspect ratios differ,
 * CropCalculator first picks a rectangle with the target's ratio, placed according to CropPin,
 * which is cut out and swapped in so the scale that follows does not stretch the picture. The
 * bitmap is then resampled with high filter quality and replaces the image's bitmap.
 */
using DormeTia.Core.Crop;
using DormeTia.Core.ImageCommands;
using SkiaSharp;

namespace DormeTia.Core.ImageCommandProcessors;

public class ResizeCommandProcessor : ICommandProcessor<ResizeImageCommand>
{
    public DnsImage Process(ResizeImageCommand imageCommand)
    {
        var image = imageCommand.DnsImage;

        var sourceAspectRatio = CropCalculator.GetAspectRatio(image.Width, image.Height);
        var targetAspectRatio = CropCalculator.GetAspectRatio(imageCommand.Width, imageCommand.Height);

        if(!CropCalculator.IsSameAspectRatio(sourceAspectRatio, targetAspectRatio))
        {
            var rectToCrop = CropCalculator.GetAspectCropRect(image.Width, image.Height, sourceAspectRatio, targetAspectRatio, imageCommand.CropPin);
            var croppedImage = new SKBitmap(rectToCrop.Width, rectToCrop.Height, false);

            image.Mat.ExtractSubset(croppedImage, rectToCrop);

            image.ReplaceMat(croppedImage);
        }

        var scaledImage = image.Mat.Resize(new SKImageInfo(imageCommand.Width, imageCommand.Height), SKFilterQuality.High);
        
        image.ReplaceMat(scaledImage);
        
        return image;
    }

}
