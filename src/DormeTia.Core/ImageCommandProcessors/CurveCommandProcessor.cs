/*
 * Applies a tone curve to an image. SplineInterpolation expands the curve's input and output
 * points into a byte lookup table, and a colour filter applies that table while the image is drawn
 * into a new bitmap, which then replaces the image's bitmap.
 */
using DormeTia.Core.Curves;
using DormeTia.Core.ImageCommands;
using SkiaSharp;

namespace DormeTia.Core.ImageCommandProcessors;

public class CurveCommandProcessor : ICommandProcessor<CurveImageCommand>
{
    private readonly ICurvesProvider _curvesProvider;

    public CurveCommandProcessor(ICurvesProvider curvesProvider)
    {
        _curvesProvider = curvesProvider;
    }

    public DnsImage Process(CurveImageCommand imageCommand)
    {
        // A named curve takes precedence over a custom one; if neither yields a curve, the image
        // is returned untouched.
        var curve = imageCommand.NamedCurve != null ? _curvesProvider.GetNamedCurveFor(imageCommand.NamedCurve) : imageCommand.CustomCurve;
        if (curve == null) return imageCommand.DnsImage;
        
        var lut = SplineInterpolation.CreateLUT(curve.Input, curve.Output);

        ApplyLUT(imageCommand.DnsImage, lut);

        return imageCommand.DnsImage;
    }

    private void ApplyLUT(DnsImage dnsImage, byte[] lut)
    {
        var sourceBitmap = dnsImage.Mat;
        var resultBitmap = new SKBitmap(sourceBitmap.Width, sourceBitmap.Height, false);

        using (var canvas = new SKCanvas(resultBitmap))
        {
            using var paint = new SKPaint();
            // The same table drives red, green and blue, and the null alpha table leaves alpha
            // unchanged.
            paint.ColorFilter = SKColorFilter.CreateTable(null, lut, lut, lut);
            canvas.DrawBitmap(sourceBitmap, 0, 0, paint);
        }

        dnsImage.ReplaceMat(resultBitmap);
    }
}
