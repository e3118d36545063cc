using SkiaSharp;

namespace DormeTia.Core.ImageCommands;

public class MonotoneImageCommand(DnsImage dnsImage, SKColor colour) : ImageCommand(dnsImage)
{
    public SKColor Colour { get; } = colour;
}
