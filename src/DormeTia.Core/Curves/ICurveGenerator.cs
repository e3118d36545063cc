namespace DormeTia.Core.Curves;

public interface ICurveGenerator
{
    Task<Curve> GenerateCurveFrom(DnsImage image);
}
