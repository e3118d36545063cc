namespace DormeTia.Core.ImageCommands;

public class CreateRa4NegativeCommand(DnsImage dnsImage) : ImageCommand(dnsImage);
