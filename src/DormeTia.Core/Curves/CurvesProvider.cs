namespace DormeTia.Core.Curves;

/// <summary>
/// Keeps each saved curve as an .acv file, named after the curve, in the folder it is given.
/// </summary>
public class CurvesProvider : ICurvesProvider
{
    private readonly string _folder;

    public CurvesProvider(string folder)
    {
        _folder = folder;
    }

    public IEnumerable<Curve> GetCurves()
    {
        if (!Directory.Exists(_folder)) return [];

        return Directory.GetFiles(_folder, "*.acv")
            .OrderBy(path => path)
            .Select(path =>
            {
                var data = File.ReadAllBytes(path);
                var (input, output) = AcvSerializer.Deserialize(data);
                return new Curve(Guid.NewGuid(), Path.GetFileNameWithoutExtension(path), input, output, data);
            })
            .ToList();
    }

    public Curve? GetNamedCurveFor(string name) => GetCurves().FirstOrDefault(curve => curve.Name == name);

    public async Task SaveCurve(Curve curve)
    {
        Directory.CreateDirectory(_folder);
        var fileName = string.Concat(curve.Name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
        await File.WriteAllBytesAsync(Path.Combine(_folder, fileName + ".acv"),
            AcvSerializer.Serialize(curve.Input, curve.Output));
    }
}
