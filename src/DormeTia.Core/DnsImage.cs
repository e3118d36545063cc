using SkiaSharp;

namespace DormeTia.Core;

/// <summary>
/// An image being edited: its pixels (Mat), the file it came from and the metadata read from it.
/// Disposing it more than once is harmless.
/// </summary>
public class DnsImage : IDisposable
{
    public DnsImage(SKBitmap mat, string originalFileName = "", Dictionary<string, string>? metadata = null)
    {
        Mat = mat;
        OriginalFileName = originalFileName;
        Metadata = metadata ?? new Dictionary<string, string>();
    }

    public SKBitmap Mat { get; private set; }
    public int Width => Mat.Width;
    public int Height => Mat.Height;
    public string OriginalFileName { get; set; }
    public Dictionary<string, string> Metadata { get; set; }

    /// <summary>
    /// Takes the new bitmap and disposes the one it replaces.
    /// </summary>
    public void ReplaceMat(SKBitmap mat)
    {
        if (ReferenceEquals(mat, Mat)) return;
        var old = Mat;
        Mat = mat;
        old?.Dispose();
    }

    /// <summary>
    /// A new image with this one's file name and metadata and its own copy of the given pixels.
    /// </summary>
    public DnsImage CloneWithNewMat(SKBitmap mat) => new(mat.Copy(), OriginalFileName, Metadata);

    public void Dispose() => Mat?.Dispose();
}
