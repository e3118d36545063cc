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

        using var codec = SKCodec.Create(path)
                          ?? throw new InvalidDataException($"The file {Path.GetFileName(path)} is not a readable image.");
        // The decoded colour space is kept, so the image's information can name it.
        var info = codec.Info.WithColorType(SKColorType.Bgra8888).WithAlphaType(SKAlphaType.Premul);
        var bitmap = new SKBitmap(info);
        if (codec.GetPixels(info, bitmap.GetPixels()) is not (SKCodecResult.Success or SKCodecResult.IncompleteInput))
        {
            bitmap.Dispose();
            throw new InvalidDataException($"The file {Path.GetFileName(path)} could not be converted.");
        }
        return bitmap;
    });
}
