namespace DormeTia.Core.ImageCommands;

public class DesaturateImageCommand(DnsImage dnsImage) : ImageCommand(dnsImage);
