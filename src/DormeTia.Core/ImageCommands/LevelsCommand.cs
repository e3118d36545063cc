namespace DormeTia.Core.ImageCommands;

/// <summary>
/// Black and white points as percentages of the tonal range.
/// </summary>
public class LevelsCommand(DnsImage dnsImage, int blackAmount, int whiteAmount) : ImageCommand(dnsImage)
{
    public int BlackAmount { get; } = blackAmount;
    public int WhiteAmount { get; } = whiteAmount;
}
