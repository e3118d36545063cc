namespace DormeTia.Core.Curves;

public interface ICurvesProvider
{
    IEnumerable<Curve> GetCurves();
    Curve? GetNamedCurveFor(string name);
    Task SaveCurve(Curve curve);
}
