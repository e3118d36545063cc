using DormeTia.Core.ChannelExport;
using DormeTia.Core.IO;
using SkiaSharp;
using static DormeTia.Core.Tests.TestSupport;

namespace DormeTia.Core.Tests;

public class ChannelAndStorageTests
{
    // Cyan, black and red pixels side by side.
    private static readonly SKColor[] Row = [new(0, 255, 255), SKColors.Black, SKColors.Red];

    [Theory]
    [InlineData(ExportMode.RGB, new[] { "0,0,255", "255,0,0", "255,0,0" })]
    // A plate is dark where its ink goes: cyan needs only C, black only K, red M and Y.
    [InlineData(ExportMode.CMYK, new[] { "0,255,255", "255,255,0", "255,255,0", "255,0,255" })]
    public void SplitChannels_GivesOneGreyPlatePerChannel(ExportMode mode, string[] expectedPlates)
    {
        using var image = Image(3, 1, (x, _) => Row[x]);
        var plates = new ChannelSplitter().SplitChannels(image, mode).ToList();

        Assert.Equal(expectedPlates.Length, plates.Count);
        for (var p = 0; p < plates.Count; p++)
        {
            var expected = expectedPlates[p].Split(',').Select(int.Parse).ToArray();
            for (var x = 0; x < 3; x++) Assert.Equal(Grey(expected[x]), plates[p].Mat.GetPixel(x, 0));
        }
    }

    [Fact]
    public async Task JsonDataRepository_KeepsValuesAcrossInstances()
    {
        using var folder = new TempFolder();
        await new JsonDataRepository(folder.Path).SaveDataAsync(new List<string> { "warm", "cold" }, DataStorageKeys.Presets);

        var repository = new JsonDataRepository(folder.Path);
        Assert.Equal(["warm", "cold"], repository.LoadData<List<string>>(DataStorageKeys.Presets));
        Assert.Null(repository.LoadData<List<string>>(DataStorageKeys.Palette));
        Assert.Equal(0, repository.LoadData<int>(DataStorageKeys.Theme));
    }
}
