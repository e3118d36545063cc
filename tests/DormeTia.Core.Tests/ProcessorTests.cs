/*
 * Sends single commands through the full bus from TestSupport on tiny images and checks exact
 * pixels, allowing small tolerances where values are rounded or resampled.
 */
using DormeTia.Core.Crop;
using DormeTia.Core.ImageCommands;
using DormeTia.Core.Processing;
using SkiaSharp;
using static DormeTia.Core.Tests.TestSupport;

namespace DormeTia.Core.Tests;

public class ProcessorTests
{
    private static readonly SKColor Sample = new(10, 100, 200);
    private readonly CommandBus _bus = CreateBus();

    [Theory]
    [InlineData(FlipType.Vertical, 0, 1)]
    [InlineData(FlipType.HorizontalAndVertical, 2, 1)]
    public async Task Flip_MovesTheMarkedCorner(FlipType flipType, int expectedX, int expectedY)
    {
        // Red starts at (0,0) of a 3×2 image. A vertical flip moves it to (0,1); flipping both
        // ways moves it to (2,1).
        using var result = await _bus.Process(new FlipImageCommand(
            Image(3, 2, (x, y) => x == 0 && y == 0 ? SKColors.Red : SKColors.White), flipType));
        Assert.Equal(SKColors.Red, result.Mat.GetPixel(expectedX, expectedY));
        Assert.Equal(SKColors.White, result.Mat.GetPixel(0, 0));
    }

    [Fact]
    public async Task Contrast_ZeroKeepsAndMinusHundredFlattens()
    {
        using var image = Image(1, 1, (_, _) => Sample);

        // The input image itself is checked after Process, so the contrast processor changes it in
        // place.
        await _bus.Process(new ContrastCommand(image, 0, 0));
        AssertColour(Sample, image.Mat.GetPixel(0, 0));

        await _bus.Process(new ContrastCommand(image, -100, 0));
        AssertColour(Grey(128), image.Mat.GetPixel(0, 0));
    }

    [Fact]
    public async Task Resize_KeepsTheRightPinnedSide()
    {
        using var image = Image(200, 100, (x, _) => x < 100 ? SKColors.Red : SKColors.Blue);
        // The 200×100 image becomes 50×50 and only the right, blue half survives. A tolerance of 2
        // allows for resampling near the cut.
        using var result = await _bus.Process(new ResizeImageCommand(image, 50, 50, CropPin.Right));
        Assert.Equal((50, 50), (result.Width, result.Height));
        Assert.All(result.Mat.Pixels, pixel => AssertColour(SKColors.Blue, pixel, 2));
    }
}
