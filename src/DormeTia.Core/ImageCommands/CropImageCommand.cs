namespace DormeTia.Core.ImageCommands;

/// <summary>
/// The rectangle is given in the coordinates of the image scaled to ScaledWidth × ScaledHeight.
/// </summary>
public class CropImageCommand(DnsImage dnsImage, double scaledWidth, double scaledHeight, double startX,
    double startY, double cropWidth, double cropHeight) : ImageCommand(dnsImage)
{
    public double ScaledWidth { get; } = scaledWidth;
    public double ScaledHeight { get; } = scaledHeight;
    public double StartX { get; } = startX;
    public double StartY { get; } = startY;
    public double CropWidth { get; } = cropWidth;
    public double CropHeight { get; } = cropHeight;
}
