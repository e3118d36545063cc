/*
 * Shared helpers for the Core tests. CreateBus registers every processor on one CommandBus. Image
 * builds a DnsImage from a colour function, and AssertColour compares RGB within a tolerance.
 * TempFolder gives each test its own folder, deleted on Dispose.
 */
using DormeTia.Core.Curves;
using DormeTia.Core.ImageCommandProcessors;
using DormeTia.Core.Processing;
using SkiaSharp;

namespace DormeTia.Core.Tests;

internal static class TestSupport
{
    /// <summary>
    /// Every processor on one bus, as the program registers them. Without a provider the curves
    /// come from a temp folder that is never created, so there is nothing to clean up.
    /// </summary>
    public static CommandBus CreateBus(ICurvesProvider curvesProvider = null) => new CommandBus()
        .Register(new InvertImageCommandProcessor())
        .Register(new DesaturateCommandProcessor())
        .Register(new MonotoneCommandProcessor())
        .Register(new CreateRa4NegativeCommandProcessor())
        .Register(new FlipImageCommandProcessor())
        .Register(new RotateImageCommandProcessor())
        .Register(new LevelsCommandProcessor())
        .Register(new ContrastCommandProcessor())
        .Register(new AddBorderCommandProcessor())
        .Register(new CurveCommandProcessor(curvesProvider
            ?? new CurvesProvider(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")))))
        .Register(new CropImageCommandProcessor())
        .Register(new ResizeCommandProcessor());

    /// <summary>
    /// Pixels are filled row by row: index i is x = i % width, y = i / width. With width 3, i = 4
    /// is (1,1).
    /// </summary>
    public static DnsImage Image(int width, int height, Func<int, int, SKColor> colourAt, string name = "test.png") =>
        new(new SKBitmap(width, height)
        {
            Pixels = Enumerable.Range(0, width * height).Select(i => colourAt(i % width, i / width)).ToArray()
        }, name);

    /// <summary>
    /// Values outside 0 to 255 wrap when cast to byte.
    /// </summary>
    public static SKColor Grey(int value) => new((byte)value, (byte)value, (byte)value);

    /// <summary>
    /// Each of red, green and blue must lie within the tolerance; alpha is not compared.
    /// </summary>
    public static void AssertColour(SKColor expected, SKColor actual, int tolerance = 1) =>
        Assert.True(Math.Abs(expected.Red - actual.Red) <= tolerance && Math.Abs(expected.Green - actual.Green) <= tolerance
                    && Math.Abs(expected.Blue - actual.Blue) <= tolerance, $"expected {expected}, got {actual}");
}

internal sealed class TempFolder : IDisposable
{
    /// <summary>
    /// Each instance gets a unique name but creates nothing. The folder exists only once something
    /// writes to it, which is why Dispose checks first.
    /// </summary>
    public string Path { get; } =
        System.IO.Path.Combine(System.IO.Path.GetTempPath(), "DormeTia.Core.Tests." + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(Path)) Directory.Delete(Path, true);
    }
}
