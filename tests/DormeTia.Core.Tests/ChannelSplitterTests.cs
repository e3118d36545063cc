using DormeTia.Core.ChannelExport;
using SkiaSharp;
using static DormeTia.Core.Tests.TestSupport;

namespace DormeTia.Core.Tests;

public class ChannelSplitterTests
{
    // Cyan, black and red pixels side by side.
    private static readonly SKColor[] Row = [new(0, 255, 255), SKColors.Black, SKColors.Red];

    [Fact]
    public void SplitChannels_Cmyk_GivesOneGreyPlatePerInk()
    {
        // A plate is dark where its ink goes: cyan needs only C, black only K, red M and Y.
        string[] expectedPlates = ["0,255,255", "255,255,0", "255,255,0", "255,0,255"];
        using var image = Image(3, 1, (x, _) => Row[x]);
        var plates = new ChannelSplitter().SplitChannels(image, ExportMode.CMYK).ToList();

        Assert.Equal(expectedPlates.Length, plates.Count);
        for (var p = 0; p < plates.Count; p++)
        {
            var expected = expectedPlates[p].Split(',').Select(int.Parse).ToArray();
            for (var x = 0; x < 3; x++) Assert.Equal(Grey(expected[x]), plates[p].Mat.GetPixel(x, 0));
        }
    }
}
