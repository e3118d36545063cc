using DormeTia.Core.Curves;

namespace DormeTia.Core.ImageCommands;

/// <summary>
/// A named curve is looked up among the saved ones; otherwise the custom curve is applied.
/// </summary>
public class CurveImageCommand(DnsImage dnsImage, string? namedCurve, Curve? customCurve) : ImageCommand(dnsImage)
{
    public string? NamedCurve { get; } = namedCurve;
    public Curve? CustomCurve { get; } = customCurve;
}
