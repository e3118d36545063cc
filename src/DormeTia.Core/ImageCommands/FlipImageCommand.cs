namespace DormeTia.Core.ImageCommands;

public enum FlipType
{
    Horizontal,
    Vertical,
    HorizontalAndVertical
}

public class FlipImageCommand(DnsImage dnsImage, FlipType flipType) : ImageCommand(dnsImage)
{
    public FlipType FlipType { get; } = flipType;
}
