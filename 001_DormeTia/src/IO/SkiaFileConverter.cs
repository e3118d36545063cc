using SkiaSharp;

namespace DormeTia.IO;

/// <summary>
/// Decodes the formats SkiaSharp reads into a Bgra8888 / Premul bitmap.
/// </summary>
public class SkiaFileConverter : IFileConverter
{
    private static readonly string[] FileTypes = [".png", ".jpg", ".jpeg", ".bmp", ".gif", ".webp", ".ico", ".wbmp"];

    public bool CanConvert(string fileType) => FileTypes.Contains(fileType?.ToLowerInvariant());

    /// <summary>
    /// A file that does not decode throws InvalidDataException.
    /// </summary>
    public Task<SKBitmap> Convert(string path, string fileType) => Task.Run(() =>
    {
        if (!File.Exists(path)) throw new FileNotFoundException($"The file {path} does not exist.", path);

        var bitmap = SKBitmap.Decode(path)
                     ?? throw new InvalidDataException($"The file {Path.GetFileName(path)} is not a readable image.");
        if (bitmap.ColorType == SKColorType.Bgra8888 && bitmap.AlphaType == SKAlphaType.Premul) return bitmap;

        using (bitmap)
        {
            var converted = new SKBitmap(bitmap.Width, bitmap.Height, SKColorType.Bgra8888, SKAlphaType.Premul);
            using var source = bitmap.PeekPixels();
            using var target = converted.PeekPixels();
            if (source is null || target is null || !source.ReadPixels(target))
            {
                converted.Dispose();
                throw new InvalidDataException($"The file {Path.GetFileName(path)} could not be converted.");
            }
            return converted;
        }
    });
}
