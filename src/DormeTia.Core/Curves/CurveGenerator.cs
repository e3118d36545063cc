/*
 * Builds a curve by reading an image as a 16 by 16 grid of patches. The image is resized to 2048
 * by 2048 and desaturated through the command bus, and then the mean brightness of each cell is
 * read in row order. The 256 measured values are stretched to 0..255, forced to run in one
 * direction, Gaussian-smoothed and pinned at both ends. They are then paired with the patch
 * numbers 0..255 and passed through CurveSimplifier into a new Curve named after the file.
 */
using DormeTia.Core.ImageCommands;
using SkiaSharp;

namespace DormeTia.Core.Curves;

public class CurveGenerator : ICurveGenerator
{
    private ICommandBus _commandBus;
    private const int Threshold = 4;
    private const double AnomalyFactor = 2.0;

    public CurveGenerator(ICommandBus commandBus)
    {
        _commandBus = commandBus;
    }

    public async Task<Curve> GenerateCurveFrom(DnsImage image)
    {
        var resizeCommand = new ResizeImageCommand(image, 2048, 2048);
        var resizedImage = await _commandBus.Process(resizeCommand);
        
        var desaturatedImageCommand = new DesaturateImageCommand(resizedImage);
        var desaturatedImage = await _commandBus.Process(desaturatedImageCommand);
        
        var (averages, keyValues) = GetAverageGrayscaleValues(desaturatedImage.Mat);
        averages = NormalizeGrayscaleValues(averages);

        // A first patch brighter than the last marks the image as negative, so the curve is made
        // to fall rather than rise; this reads indexes 0 and 255, so it needs all 256 values.
        bool isNegative = averages[0] > averages[255];

        var monotonicValues = ForceMonotonicity(averages, isNegative);
        var smoothedValues = SmoothCurve(monotonicValues, 15, 2.0);
        // Smoothing pulls the ends of a one-way curve inward, so they are reset: for a negative,
        // element 0 becomes 255 and element 255 becomes 0, and the reverse otherwise.
        smoothedValues[0] = isNegative ? 255 : 0;
        smoothedValues[255] = isNegative ? 0 : 255;

        // Measured brightness becomes the input axis and the patch number the output axis.
        var input = smoothedValues.ToArray();
        var output = keyValues.ToArray();

        var (newInput, newOutput) = CurveSimplifier.Simplify(input, output, 1);

        // Only the last extension is dropped: "scan.v2.tif" gives "scan.v2", and a name without a
        // dot is kept whole.
        var baseName = image.OriginalFileName.Contains('.')
            ? image.OriginalFileName.Substring(0, image.OriginalFileName.LastIndexOf('.'))
            : image.OriginalFileName;
        
        return new Curve(
            Guid.NewGuid(),
            $"Curve - {baseName}",
            newInput,
            newOutput
        );
    }

    private unsafe (List<int> GrayscaleValues, List<int> KeyValues) GetAverageGrayscaleValues(SKBitmap image)
    {
        var averageGrayscaleValues = new List<int>();
        var keyList = new List<int>();

        var pixmap = image.PeekPixels();

        if (pixmap == null)
            return (averageGrayscaleValues, keyList);

        // Cells are square because the height reuses the width, giving 128 pixels at 2048 wide.
        // Unlike in ColourGenerator, the averages stay on a 0..255 scale and are truncated to int.
        var gridSize = 16;
        var cellWidth = (float)image.Width / gridSize;
        var cellHeight = cellWidth;
        var samplingWindowRatio = 0.4f;

        var basePixelPtr = (byte*)pixmap.GetPixels().ToPointer();
        var rowBytesBase = pixmap.RowBytes;
        var bytesPerPixel = pixmap.BytesPerPixel;

        for (var yIndex = 0; yIndex < gridSize; yIndex++)
        {
            for (var xIndex = 0; xIndex < gridSize; xIndex++)
            {
                double totalGrayscale = 0;
                var sampledPixelCount = 0;

                // Each window is the middle 40% of its cell: cell 0 spans x and y from 38 up to
                // 89, which is 51 pixels per side.
                var startX = (int)(xIndex * cellWidth + cellWidth * (1 - samplingWindowRatio) / 2);
                var endX = (int)(startX + cellWidth * samplingWindowRatio);
                var startY = (int)(yIndex * cellHeight + cellHeight * (1 - samplingWindowRatio) / 2);
                var endY = (int)(startY + cellHeight * samplingWindowRatio);

                for (var y = startY; y < endY && y < image.Height; y++)
                {
                    var rowPtr = basePixelPtr + y * rowBytesBase;

                    for (var x = startX; x < endX && x < image.Width; x++)
                    {
                        var pixelPtr = rowPtr + x * bytesPerPixel;

                        var blue = pixelPtr[0];
                        var green = pixelPtr[1];
                        var red = pixelPtr[2];

                        var grayscale = (0.2126 * red + 0.7152 * green + 0.0722 * blue);

                        totalGrayscale += grayscale;
                        sampledPixelCount++;
                    }
                }

                var averageGrayscale = sampledPixelCount > 0 ? (int)(totalGrayscale / sampledPixelCount) : 0;
                averageGrayscaleValues.Add(averageGrayscale);
                keyList.Add(yIndex * gridSize + xIndex);
            }
        }

        return (averageGrayscaleValues, keyList);
    }

    /// <summary>
    /// Returns a copy turned into a running maximum, or into a running minimum when decreasing: a
    /// rising input of 10, 8, 12 becomes 10, 10, 12.
    /// </summary>
    private List<int> ForceMonotonicity(List<int> values, bool decreasing)
    {
        var adjustedValues = new List<int>(values);

        if (decreasing)
        {
            for (var i = 1; i < adjustedValues.Count; i++)
            {
                if (adjustedValues[i] > adjustedValues[i - 1])
                {
                    adjustedValues[i] = adjustedValues[i - 1];
                }
            }
        }
        else
        {
            for (var i = 1; i < adjustedValues.Count; i++)
            {
                if (adjustedValues[i] < adjustedValues[i - 1])
                {
                    adjustedValues[i] = adjustedValues[i - 1];
                }
            }
        }

        return adjustedValues;
    }

    /// <summary>
    /// Each output is the kernel-weighted mean of neighbours at offsets -7 to +7 for a window of
    /// 15. Near the ends only in-range taps count and their weights are re-summed, so the ends are
    /// not pulled toward zero; results are truncated to int.
    /// </summary>
    private List<int> SmoothCurve(List<int> values, int windowSize = 10, double sigma = 1.0)
    {
        var smoothedValues = new List<int>();
        var kernel = CreateGaussianKernel(windowSize, sigma);

        for (var i = 0; i < values.Count; i++)
        {
            double weightedSum = 0;
            double weightTotal = 0;

            for (var k = 0; k < windowSize; k++)
            {
                var targetIndex = i + k - windowSize / 2;

                if (targetIndex >= 0 && targetIndex < values.Count)
                {
                    weightedSum += values[targetIndex] * kernel[k];
                    weightTotal += kernel[k];
                }
            }

            var smoothedValue = (int)(weightedSum / weightTotal);
            smoothedValues.Add(smoothedValue);
        }

        return smoothedValues;
    }

    /// <summary>
    /// Builds Gaussian weights centred on size / 2 and divides them by their sum so they add up to
    /// 1, which cancels the constant factor in front of Math.Exp.
    /// </summary>
    private double[] CreateGaussianKernel(int size, double sigma)
    {
        var kernel = new double[size];
        var halfSize = size / 2;
        var kernelSum = 0.0;
        for (var i = 0; i < size; i++)
        {
            kernel[i] = Math.Exp(-0.5 * Math.Pow((i - halfSize) / sigma, 2)) /
                        (sigma * Math.Sqrt(2 * Math.PI));
            kernelSum += kernel[i];
        }

        for (var i = 0; i < size; i++)
        {
            kernel[i] /= kernelSum;
        }

        return kernel;
    }

    /// <summary>
    /// Maps the 2nd and 98th percentiles to 0 and 255 and clamps the rest: with 256 values, min is
    /// sorted[5] and max is sorted[250]. If max is not above min, every value becomes 128, and an
    /// empty list throws on the index lookup.
    /// </summary>
    private List<int> NormalizeGrayscaleValues(List<int> values)
    {
        var sortedValues = values.OrderBy(v => v).ToList();
        var min = sortedValues[(int)(values.Count * 0.02)];
        var max = sortedValues[(int)(values.Count * 0.98)];

        if (max <= min)
        {
            return values.Select(_ => 128).ToList();
        }

        return values
            .Select(v => (int)Math.Clamp((v - min) / (double)(max - min) * 255, 0, 255))
            .ToList();
    }
}
