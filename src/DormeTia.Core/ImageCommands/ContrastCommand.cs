namespace DormeTia.Core.ImageCommands;

/// <summary>
/// Contrast and brightness each run from -100 to 100; 0 leaves the image unchanged.
/// </summary>
public class ContrastCommand(DnsImage dnsImage, int contrast, int brightness) : ImageCommand(dnsImage)
{
    public int Contrast { get; } = contrast;
    public int Brightness { get; } = brightness;
}
