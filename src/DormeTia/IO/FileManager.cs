using Avalonia.Platform.Storage;
using DormeTia.Core;
using DormeTia.Licencing;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using SkiaSharp;

namespace DormeTia.IO;

/// <summary>
/// Opens images through the first converter that takes their extension and saves them as PNG or
/// JPEG. While the program is not activated every saved image carries an evaluation watermark.
/// </summary>
public class FileManager(LicenseVerifier licenseVerifier, params IFileConverter[] converters) : IFileManager
{
    private const string WatermarkText = "DormeTia evaluation";

    private static readonly string[] KnownFileTypes =
        [".png", ".jpg", ".jpeg", ".bmp", ".gif", ".webp", ".ico", ".wbmp"];

    public string[] OpenFileTypes { get; } = KnownFileTypes
        .Where(fileType => converters.Any(converter => converter.CanConvert(fileType)))
        .Select(fileType => "*" + fileType)
        .ToArray();

    public FilePickerFileType[] SaveFileTypes { get; } =
    [
        new("PNG") { Patterns = ["*.png"], MimeTypes = ["image/png"], AppleUniformTypeIdentifiers = ["public.png"] },
        new("JPEG") { Patterns = ["*.jpg", "*.jpeg"], MimeTypes = ["image/jpeg"], AppleUniformTypeIdentifiers = ["public.jpeg"] }
    ];

    public async Task<DnsImage> LoadFileAsDnsImage(IStorageFile fileResult)
    {
        var path = fileResult.TryGetLocalPath()
                   ?? throw new NotSupportedException($"{fileResult.Name} is not a local file and cannot be opened.");
        var fileType = Path.GetExtension(path).ToLowerInvariant();
        var converter = converters.FirstOrDefault(c => c.CanConvert(fileType))
                        ?? throw new NotSupportedException($"Files of type \"{fileType}\" cannot be opened.");

        var bitmap = await converter.Convert(path, fileType);
        var metadata = await Task.Run(() => ReadMetadata(path));
        return new DnsImage(bitmap, fileResult.Name, metadata);
    }

    public async Task<bool> SaveDnsImageAsFile(DnsImage image, IStorageFile fileResult)
    {
        try
        {
            var isJpeg = Path.GetExtension(fileResult.Name).ToLowerInvariant() is ".jpg" or ".jpeg";
            var activated = licenseVerifier.IsActivated;
            using var data = await Task.Run(() =>
            {
                using var watermarked = activated ? null : Watermark(image.Mat);
                return (watermarked ?? image.Mat)
                    .Encode(isJpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, isJpeg ? 95 : 100);
            });
            if (data is null) return false;

            await using var stream = await fileResult.OpenWriteAsync();
            if (stream.CanSeek) stream.SetLength(0);
            await stream.WriteAsync(data.ToArray());
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Every tag of the EXIF directories; metadata that cannot be read gives an empty result.
    /// </summary>
    private static Dictionary<string, string> ReadMetadata(string path)
    {
        var metadata = new Dictionary<string, string>();
        try
        {
            foreach (var directory in ImageMetadataReader.ReadMetadata(path).OfType<ExifDirectoryBase>())
                foreach (var tag in directory.Tags)
                    metadata[$"{directory.Name} - {tag.Name}"] = tag.Description ?? string.Empty;
        }
        catch (Exception)
        {
            metadata.Clear();
        }
        return metadata;
    }

    /// <summary>
    /// A copy of the bitmap with the evaluation text repeated diagonally across it.
    /// </summary>
    private static SKBitmap Watermark(SKBitmap source)
    {
        var result = new SKBitmap(source.Width, source.Height, SKColorType.Bgra8888, SKAlphaType.Premul);
        using var canvas = new SKCanvas(result);
        canvas.Clear(SKColors.Transparent);
        canvas.DrawBitmap(source, 0, 0);

        var textSize = Math.Max(12f, Math.Max(Math.Min(source.Width, source.Height) / 10f,
            Math.Max(source.Width, source.Height) / 40f));
        using var fill = new SKPaint
        {
            Typeface = SKTypeface.Default, TextSize = textSize, IsAntialias = true,
            Color = new SKColor(255, 255, 255, 120)
        };
        using var outline = new SKPaint
        {
            Typeface = SKTypeface.Default, TextSize = textSize, IsAntialias = true,
            Color = new SKColor(0, 0, 0, 120), Style = SKPaintStyle.Stroke, StrokeWidth = textSize / 14f
        };

        var textWidth = fill.MeasureText(WatermarkText);
        var columnStep = textWidth + textSize * 1.5f;
        var rowStep = textSize * 3f;
        var reach = (float)Math.Sqrt((double)source.Width * source.Width + (double)source.Height * source.Height) / 2f
                    + textWidth;

        canvas.Translate(source.Width / 2f, source.Height / 2f);
        canvas.RotateDegrees(-30);
        var row = 0;
        for (var y = -reach; y <= reach; y += rowStep, row++)
        {
            // Alternate rows are shifted by half a step so the text forms a staggered grid.
            for (var x = -reach - (row % 2) * columnStep / 2f; x <= reach; x += columnStep)
            {
                canvas.DrawText(WatermarkText, x, y, outline);
                canvas.DrawText(WatermarkText, x, y, fill);
            }
        }
        canvas.Flush();
        return result;
    }
}
