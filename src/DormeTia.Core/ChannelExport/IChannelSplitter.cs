namespace DormeTia.Core.ChannelExport;

public interface IChannelSplitter
{
    /// <summary>
    /// One grey image per channel, in the mode's order: R, G, B or C, M, Y, K.
    /// </summary>
    IEnumerable<DnsImage> SplitChannels(DnsImage image, ExportMode mode);
}
