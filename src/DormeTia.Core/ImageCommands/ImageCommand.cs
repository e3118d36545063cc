namespace DormeTia.Core.ImageCommands;

/// <summary>
/// A command carries the image it works on; the arguments after it in a command's constructor are
/// its parameters.
/// </summary>
public abstract class ImageCommand(DnsImage dnsImage)
{
    public DnsImage DnsImage { get; } = dnsImage;
}
