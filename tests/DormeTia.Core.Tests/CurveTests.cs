/*
 * Checks the curve code in Core end to end. It covers the 256-entry spline lookup table,
 * simplifying points within a tolerance, the ACV byte layout, building a curve from a scanned grey
 * chart, and saving a curve to a folder so a fresh provider and the bus can apply it by name.
 */
using DormeTia.Core.Curves;
using DormeTia.Core.ImageCommands;
using SkiaSharp;
using static DormeTia.Core.Tests.TestSupport;

namespace DormeTia.Core.Tests;

public class CurveTests
{
    [Fact]
    public void CreateLUT_ThroughTheCornersIsIdentity()
    {
        // Two corner points give the straight diagonal, so entry i holds i for all 256 inputs.
        Assert.Equal(Enumerable.Range(0, 256).Select(i => (byte)i), SplineInterpolation.CreateLUT([0, 255], [0, 255]));
    }

    [Fact]
    public void CreateLUT_IsFlatBeyondTheEndsAndDoesNotOvershoot()
    {
        // A steep rise into (60, 250), then a gentle one to (200, 255): the curve stays between them.
        var lut = SplineInterpolation.CreateLUT([50, 60, 200], [0, 250, 255]);
        // lut[..51] covers inputs 0 to 50, up to and including the first point. lut[200..] covers
        // 200 to 255, from the last point on.
        Assert.All(lut[..51], value => Assert.Equal(0, value));
        Assert.All(lut[200..], value => Assert.Equal(255, value));
        Assert.All(lut[60..200], value => Assert.True(value >= 250, $"{value} undershot"));
    }

    [Fact]
    public void CreateLUT_SortsDecreasingInputAndMergesRepeatedPoints()
    {
        // Inputs come high to low, and 200 appears twice with outputs 60 and 70. The expected 65
        // is their mean, and the loop checks the falling curve never rises.
        var lut = SplineInterpolation.CreateLUT([255, 200, 200, 0], [0, 60, 70, 255]);
        Assert.Equal(255, lut[0]);
        Assert.Equal(65, lut[200]);
        Assert.Equal(0, lut[255]);
        for (var i = 1; i < 256; i++) Assert.True(lut[i] <= lut[i - 1], $"rises at {i}");
    }

    [Fact]
    public void Simplify_DropsPointsWithinToleranceAndKeepsTheRest()
    {
        // (128, 131) is 2.1 off the diagonal; the others are within 2 of the lines through kept points.
        var (input, output) = CurveSimplifier.Simplify([0, 64, 128, 192, 255], [0, 64, 131, 192, 255], 2);
        Assert.Equal([0, 128, 255], input);
        Assert.Equal([0, 131, 255], output);
    }

    [Fact]
    public void Acv_RoundTripsWithABigEndianHeader()
    {
        int[] input = [0, 64, 255];
        int[] output = [10, 80, 250];
        var data = AcvSerializer.Serialize(input, output);

        // Each value is a big-endian 16-bit word. After 4, 1 and the count 3, the first point
        // appears as 10 then 0, so output is written ahead of input.
        Assert.Equal(new byte[] { 0, 4, 0, 1, 0, 3, 0, 10, 0, 0 }, data[..10]);
        var (readInput, readOutput) = AcvSerializer.Deserialize(data);
        Assert.Equal(input, readInput);
        Assert.Equal(output, readOutput);
    }

    [Fact]
    public async Task GenerateCurveFrom_FollowsALightToDarkChart()
    {
        // 16×16 cells of 32 px; cell k = y * 16 + x holds grey 255 - k.
        using var chart = Image(512, 512, (x, y) =>
        {
            // Integer division picks the cell. Pixel (40, 70) lies in row 2, column 1, so k = 33
            // and its grey is 222; k runs 0 to 255.
            var k = y / 32 * 16 + x / 32;
            return Grey(255 - k);
        }, "chart.v2.tif");

        var curve = await new CurveGenerator(CreateBus()).GenerateCurveFrom(chart);

        // The name comes from the file name with only its last extension removed, so
        // "chart.v2.tif" keeps ".v2".
        Assert.Equal("Curve - chart.v2", curve.Name);
        Assert.All(curve.Input.Concat(curve.Output), value => Assert.InRange(value, 0, 255));
        // A chart running from light to dark gives a curve that maps input 255 to 0 and input 0 to
        // 255, with the points stored in decreasing input order.
        Assert.Equal((255, 0), (curve.Input[0], curve.Output[0]));
        Assert.Equal((0, 255), (curve.Input[^1], curve.Output[^1]));

        var lut = SplineInterpolation.CreateLUT(curve.Input, curve.Output);
        // The table spans the whole range, 255 at input 0 down to 0 at input 255.
        Assert.Equal(-255, lut[255] - lut[0]);
        for (var i = 1; i < 256; i++) Assert.True(lut[i] <= lut[i - 1], $"turns at {i}");
    }

    [Fact]
    public async Task SavedCurve_IsReadBackAndAppliedByName()
    {
        using var folder = new TempFolder();
        // A separate provider writes the curve, so reading it back through a new one on the same
        // folder proves it reached disk.
        await new CurvesProvider(folder.Path).SaveCurve(new Curve(Guid.NewGuid(), "My invert", [0, 128, 255], [255, 127, 0]));

        var provider = new CurvesProvider(folder.Path);
        var saved = Assert.Single(provider.GetCurves());
        Assert.Equal("My invert", saved.Name);
        Assert.Equal([0, 128, 255, 255, 127, 0], saved.Input.Concat(saved.Output));

        // Applied by name only if GetNamedCurveFor finds it; otherwise the image is left as it is.
        using var result = await CreateBus(provider).Process(
            new CurveImageCommand(Image(1, 1, (_, _) => new SKColor(10, 100, 200)), "My invert", null));
        // The points lie on y = 255 − x, so (10, 100, 200) becomes (245, 155, 55).
        AssertColour(new SKColor(245, 155, 55), result.Mat.GetPixel(0, 0));
    }
}
