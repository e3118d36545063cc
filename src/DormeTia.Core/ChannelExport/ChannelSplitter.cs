using SkiaSharp;

namespace DormeTia.Core.ChannelExport;

/// <summary>
/// An RGB channel's grey is the channel's value; a CMYK channel's grey is dark where that ink is
/// laid down, as on a printing plate.
/// </summary>
public class ChannelSplitter : IChannelSplitter
{
    public IEnumerable<DnsImage> SplitChannels(DnsImage image, ExportMode mode)
    {
        var pixels = image.Mat.Pixels;
        var channelCount = mode == ExportMode.RGB ? 3 : 4;
        var channels = Enumerable.Range(0, channelCount).Select(_ => new SKColor[pixels.Length]).ToArray();

        for (var i = 0; i < pixels.Length; i++)
        {
            var pixel = pixels[i];
            if (mode == ExportMode.RGB)
            {
                channels[0][i] = Grey(pixel.Red);
                channels[1][i] = Grey(pixel.Green);
                channels[2][i] = Grey(pixel.Blue);
                continue;
            }

            var red = pixel.Red / 255.0;
            var green = pixel.Green / 255.0;
            var blue = pixel.Blue / 255.0;
            var black = 1 - Math.Max(red, Math.Max(green, blue));
            var rest = black < 1 ? 1 - black : 1;

            channels[0][i] = InkGrey((1 - red - black) / rest);
            channels[1][i] = InkGrey((1 - green - black) / rest);
            channels[2][i] = InkGrey((1 - blue - black) / rest);
            channels[3][i] = InkGrey(black);
        }

        return channels.Select(channel =>
        {
            var bitmap = new SKBitmap(image.Width, image.Height);
            bitmap.Pixels = channel;
            return new DnsImage(bitmap, image.OriginalFileName, image.Metadata);
        }).ToList();
    }

    private static SKColor Grey(byte value) => new(value, value, value);

    private static SKColor InkGrey(double ink) => Grey((byte)Math.Round(255 * (1 - ink)));
}
