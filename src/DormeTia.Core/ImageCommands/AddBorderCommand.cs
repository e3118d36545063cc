using SkiaSharp;

namespace DormeTia.Core.ImageCommands;

public class AddBorderCommand(DnsImage dnsImage, int percentage, SKColor colour) : ImageCommand(dnsImage)
{
    public int Percentage { get; } = percentage;
    public SKColor Colour { get; } = colour;
}
