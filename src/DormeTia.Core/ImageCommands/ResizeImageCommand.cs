using DormeTia.Core.Crop;

namespace DormeTia.Core.ImageCommands;

/// <summary>
/// Width and height in pixels; where the aspect ratio changes, the crop keeps the side at the pin.
/// </summary>
public class ResizeImageCommand(DnsImage dnsImage, int width, int height, CropPin cropPin = CropPin.Middle)
    : ImageCommand(dnsImage)
{
    public int Width { get; } = width;
    public int Height { get; } = height;
    public CropPin CropPin { get; } = cropPin;
}
