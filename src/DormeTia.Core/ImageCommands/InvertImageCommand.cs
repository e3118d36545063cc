namespace DormeTia.Core.ImageCommands;

public class InvertImageCommand(DnsImage dnsImage) : ImageCommand(dnsImage);
