namespace DormeTia.Core.ChannelExport;

public enum ExportMode
{
    RGB,
    CMYK
}
