/*
 * Contract for turning a file of a named type into a SkiaSharp bitmap.
 */
using SkiaSharp;

namespace DormeTia.IO;

public interface IFileConverter
{
    bool CanConvert(string fileType);

    Task<SKBitmap> Convert(string path, string fileType);
}
