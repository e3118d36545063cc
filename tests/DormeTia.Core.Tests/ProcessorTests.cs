using DormeTia.Core.Crop;
using DormeTia.Core.Curves;
using DormeTia.Core.ImageCommands;
using DormeTia.Core.Processing;
using SkiaSharp;
using static DormeTia.Core.Tests.TestSupport;

namespace DormeTia.Core.Tests;

public class ProcessorTests
{
    private static readonly SKColor Sample = new(10, 100, 200);
    private readonly CommandBus _bus = CreateBus();

    [Fact]
    public async Task Invert_SubtractsEachChannelFrom255()
    {
        using var result = await _bus.Process(new InvertImageCommand(Image(2, 2, (_, _) => Sample)));
        AssertColour(new SKColor(245, 155, 55), result.Mat.GetPixel(1, 1), 0);
    }

    [Fact]
    public async Task Desaturate_GivesLuminanceGreyAndKeepsWhite()
    {
        using var result = await _bus.Process(new DesaturateImageCommand(
            Image(2, 1, (x, _) => x == 0 ? SKColors.Red : SKColors.White)));
        AssertColour(Grey(54), result.Mat.GetPixel(0, 0));
        AssertColour(SKColors.White, result.Mat.GetPixel(1, 0), 0);
    }

    [Fact]
    public async Task Monotone_TintsBlackWithTheColourAndKeepsWhite()
    {
        var tint = new SKColor(40, 80, 120);
        using var result = await _bus.Process(new MonotoneImageCommand(
            Image(2, 1, (x, _) => x == 0 ? SKColors.Black : SKColors.White), tint));
        AssertColour(tint, result.Mat.GetPixel(0, 0));
        AssertColour(SKColors.White, result.Mat.GetPixel(1, 0), 0);
    }

    [Fact]
    public async Task CreateRa4Negative_InvertsWithAWarmTint()
    {
        using var result = await _bus.Process(new CreateRa4NegativeCommand(
            Image(2, 1, (x, _) => x == 0 ? SKColors.Black : SKColors.White)));
        var (fromBlack, fromWhite) = (result.Mat.GetPixel(0, 0), result.Mat.GetPixel(1, 0));

        Assert.True(fromBlack.Blue > 128 && fromBlack.Red > fromBlack.Green && fromBlack.Green > fromBlack.Blue,
            $"black should turn light and warm, got {fromBlack}");
        Assert.True(Math.Max(fromWhite.Red, Math.Max(fromWhite.Green, fromWhite.Blue)) < 30, $"got {fromWhite}");
    }

    [Theory]
    [InlineData(FlipType.Horizontal, 2, 0)]
    [InlineData(FlipType.Vertical, 0, 1)]
    [InlineData(FlipType.HorizontalAndVertical, 2, 1)]
    public async Task Flip_MovesTheMarkedCorner(FlipType flipType, int expectedX, int expectedY)
    {
        using var result = await _bus.Process(new FlipImageCommand(
            Image(3, 2, (x, y) => x == 0 && y == 0 ? SKColors.Red : SKColors.White), flipType));
        Assert.Equal(SKColors.Red, result.Mat.GetPixel(expectedX, expectedY));
        Assert.Equal(SKColors.White, result.Mat.GetPixel(0, 0));
    }

    [Fact]
    public async Task Rotate90_SwapsSidesAndMovesTopLeftToTopRight()
    {
        using var result = await _bus.Process(new RotateImageCommand(
            Image(4, 2, (x, y) => x == 0 && y == 0 ? SKColors.Red : SKColors.White), 90));
        Assert.Equal((2, 4), (result.Width, result.Height));
        Assert.Equal(SKColors.Red, result.Mat.GetPixel(1, 0));
        Assert.Equal(SKColors.White, result.Mat.GetPixel(0, 0));
    }

    [Fact]
    public async Task Levels_StretchesBlackAndWhitePointsToTheFullRange()
    {
        int[] greys = [20, 64, 128, 235];
        using var result = await _bus.Process(new LevelsCommand(Image(4, 1, (x, _) => Grey(greys[x])), 10, 90));
        // 10% (25.5) goes to 0 and 90% (229.5) to 255: v -> (v - 25.5) * 1.25.
        int[] expected = [0, 48, 128, 255];
        for (var x = 0; x < 4; x++) AssertColour(Grey(expected[x]), result.Mat.GetPixel(x, 0));
    }

    [Fact]
    public async Task Contrast_ZeroKeepsMinusHundredFlattensBrightnessAdds()
    {
        using var image = Image(1, 1, (_, _) => Sample);

        await _bus.Process(new ContrastCommand(image, 0, 0));
        AssertColour(Sample, image.Mat.GetPixel(0, 0));

        await _bus.Process(new ContrastCommand(image, 0, 50));
        AssertColour(new SKColor(60, 150, 250), image.Mat.GetPixel(0, 0));

        await _bus.Process(new ContrastCommand(image, -100, 0));
        AssertColour(Grey(128), image.Mat.GetPixel(0, 0));
    }

    [Fact]
    public async Task AddBorder_FramesEachSideWithTheColour()
    {
        using var result = await _bus.Process(new AddBorderCommand(Image(100, 50, (_, _) => SKColors.Red), 10, SKColors.Blue));
        Assert.Equal((120, 70), (result.Width, result.Height));
        Assert.Equal(SKColors.Blue, result.Mat.GetPixel(0, 0));
        Assert.Equal(SKColors.Blue, result.Mat.GetPixel(9, 9));
        Assert.Equal(SKColors.Red, result.Mat.GetPixel(10, 10));
    }

    [Fact]
    public async Task Curve_AppliesACustomInvertingCurve()
    {
        var curve = new Curve(Guid.NewGuid(), "invert", [0, 255], [255, 0]);
        using var result = await _bus.Process(new CurveImageCommand(Image(2, 2, (_, _) => Sample), null, curve));
        AssertColour(new SKColor(245, 155, 55), result.Mat.GetPixel(0, 1));
    }

    [Fact]
    public async Task Crop_MapsTheScaledRectangleToPixels()
    {
        // Each pixel's red and green are its own x and y.
        using var image = Image(200, 100, (x, y) => new SKColor((byte)x, (byte)y, 0));
        using var result = await _bus.Process(new CropImageCommand(image, 100, 50, 10, 10, 20, 20));
        Assert.Equal((40, 40), (result.Width, result.Height));
        Assert.Equal(new SKColor(20, 20, 0), result.Mat.GetPixel(0, 0));
        Assert.Equal(new SKColor(59, 59, 0), result.Mat.GetPixel(39, 39));
    }

    [Theory]
    [InlineData(CropPin.Left, 0xFFFF0000)]
    [InlineData(CropPin.Right, 0xFF0000FF)]
    public async Task Resize_KeepsThePinnedSide(CropPin pin, uint expected)
    {
        using var image = Image(200, 100, (x, _) => x < 100 ? SKColors.Red : SKColors.Blue);
        using var result = await _bus.Process(new ResizeImageCommand(image, 50, 50, pin));
        Assert.Equal((50, 50), (result.Width, result.Height));
        Assert.All(result.Mat.Pixels, pixel => AssertColour(new SKColor(expected), pixel, 2));
    }
}
