namespace DormeTia.Core.Curves;

public interface IColourGenerator
{
    Task<ColourGeneratorResult> GenerateColorFrom(DnsImage image);
}
