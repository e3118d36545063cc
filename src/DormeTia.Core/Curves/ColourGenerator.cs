/*
 * Picks two colours for an image by measuring it on a 16 by 16 grid. The image is resized to 1600
 * by 1600 and desaturated through the command bus, and each of the 16 columns is reduced to 16
 * cell brightness averages. The columns are then ranked twice: the column whose averages vary
 * least is the smoothest, and the column with the lowest mean is the darkest. Each winning column
 * index is mapped through a fixed 16-entry table, and the two colours are returned together in a
 * ColourGeneratorResult.
 */
using DormeTia.Core.ImageCommands;
using SkiaSharp;

namespace DormeTia.Core.Curves;

public class ColourGenerator : IColourGenerator
{
    private readonly ICommandBus _commandBus;

    /// <summary>
    /// Keys run from 1 to 16, one per grid column, so a zero-based column index is looked up as
    /// index plus 1.
    /// </summary>
    private readonly Dictionary<int, SKColor> _colourMap = new()
    {
        { 1, new SKColor(30, 0, 0, 255) },
        { 2, new SKColor(30, 12, 0, 255) },
        { 3, new SKColor(31, 25, 0, 255) },
        { 4, new SKColor(26, 31, 1, 255) },
        { 5, new SKColor(12, 31, 1, 255) },
        { 6, new SKColor(0, 31, 0, 255) },
        { 7, new SKColor(0, 31, 13, 255) },
        { 8, new SKColor(0, 31, 25, 255) },
        { 9, new SKColor(0, 25, 30, 255) },
        { 10, new SKColor(0, 13, 32, 255) },
        { 11, new SKColor(0, 1, 31, 255) },
        { 12, new SKColor(11, 0, 30, 255) },
        { 13, new SKColor(25, 0, 30, 255) },
        { 14, new SKColor(30, 0, 24, 255) },
        { 15, new SKColor(32, 0, 13, 255) },
        { 16, new SKColor(0, 0, 0, 255) }
    };

    public ColourGenerator(ICommandBus commandBus)
    {
        _commandBus = commandBus;
    }

    public async Task<ColourGeneratorResult> GenerateColorFrom(DnsImage image)
    {
        var preprocessedMat = await PreprocessImage(image);

        var smoothestColumnIndex = FindSmoothestColumn(preprocessedMat);
        var darkestColumnIndex = FindDarkestColumn(preprocessedMat);

        // The column finders only return 0 to 15, so each lookup matches a key; First would throw
        // InvalidOperationException if none matched.
        var smoothestColour = _colourMap.First(cm => cm.Key == smoothestColumnIndex + 1).Value;
        var darkestColour = _colourMap.First(cm => cm.Key == darkestColumnIndex + 1).Value;

        return new ColourGeneratorResult(smoothestColour, darkestColour);
    }

    private async Task<SKBitmap> PreprocessImage(DnsImage image)
    {
        var resizedImageCommand = new ResizeImageCommand(image, 1600, 1600);
        var resizedImage = await _commandBus.Process(resizedImageCommand);

        var desaturatedCommand = new DesaturateImageCommand(resizedImage);
        var desaturatedImage = await _commandBus.Process(desaturatedCommand);

        return desaturatedImage.Mat;
    }

    /// <summary>
    /// Scores each column by adding the population standard deviation, the range and the summed
    /// neighbour differences of its 16 cell averages, and keeps the lowest score; the strict
    /// comparison means the lowest column index wins a tie.
    /// </summary>
    private int FindSmoothestColumn(SKBitmap mat)
    {
        const int gridSize = 16;
        const int stepSize = 100;

        var smoothestIndex = 0;
        var smallestComposite = double.MaxValue;

        for (var columnIndex = 0; columnIndex < gridSize; columnIndex++)
        {
            var grayscaleValues = GetGrayscaleValuesForColumn(mat, gridSize, stepSize, columnIndex);

            var mean = grayscaleValues.Average();
            // The composite adds the standard deviation, the min–max range and the summed step
            // differences, all on a 0..1 scale.
            var standardDeviation = Math.Sqrt(grayscaleValues.Average(v => Math.Pow(v - mean, 2)));
            var range = grayscaleValues.Max() - grayscaleValues.Min();
            var smoothness = CalculateSmoothness(grayscaleValues);

            var composite = standardDeviation + range + smoothness;

            if (composite < smallestComposite)
            {
                smallestComposite = composite;
                smoothestIndex = columnIndex;
            }
        }

        return smoothestIndex;
    }

    /// <summary>
    /// Runs the same scan as FindSmoothestColumn but scores by mean brightness alone, again keeping
    /// the first column on ties.
    /// </summary>
    private int FindDarkestColumn(SKBitmap mat)
    {
        const int gridSize = 16;
        const int stepSize = 100;

        var darkestIndex = 0;
        var darkestValue = double.MaxValue;

        for (var columnIndex = 0; columnIndex < gridSize; columnIndex++)
        {
            var grayscaleValues = GetGrayscaleValuesForColumn(mat, gridSize, stepSize, columnIndex);
            var averageGrayscale = grayscaleValues.Average();

            if (averageGrayscale < darkestValue)
            {
                darkestValue = averageGrayscale;
                darkestIndex = columnIndex;
            }
        }

        return darkestIndex;
    }

    /// <summary>
    /// Returns one average per grid row in the given column, each on a 0..1 scale. When PeekPixels
    /// returns null it returns 16 zeros instead, so every column scores the same and both finders
    /// pick column 0.
    /// </summary>
    private unsafe List<double> GetGrayscaleValuesForColumn(SKBitmap image, int gridSize, int stepSize, int columnIndex)
    {
        var grayscaleValues = new List<double>();

        var pixmap = image.PeekPixels();

        if (pixmap == null)
        {
            for (int row = 0; row < gridSize; row++)
            {
                grayscaleValues.Add(0);
            }
            return grayscaleValues;
        }

        var cellWidth = (float)image.Width / gridSize;
        var cellHeight = (float)image.Height / gridSize;
        var samplingWindowRatio = 0.4f;

        var basePixelPtr = (byte*)pixmap.GetPixels().ToPointer();
        var rowBytesBase = pixmap.RowBytes;
        var bytesPerPixel = pixmap.BytesPerPixel;

        for (var rowIndex = 0; rowIndex < gridSize; rowIndex++)
        {
            double totalGrayscale = 0;
            var sampledPixelCount = 0;

            // Only the central 40% of each cell is sampled on each axis: with 100-pixel cells,
            // column 2 row 0 covers x from 230 up to 270 and y from 30 up to 70, which is 1,600
            // pixels.
            var startX = (int)(columnIndex * cellWidth + cellWidth * (1 - samplingWindowRatio) / 2);
            var endX = (int)(startX + cellWidth * samplingWindowRatio);
            var startY = (int)(rowIndex * cellHeight + cellHeight * (1 - samplingWindowRatio) / 2);
            var endY = (int)(startY + cellHeight * samplingWindowRatio);

            for (var y = startY; y < endY && y < image.Height; y++)
            {
                var rowPtr = basePixelPtr + y * rowBytesBase;

                for (var x = startX; x < endX && x < image.Width; x++)
                {
                    var pixelPtr = rowPtr + x * bytesPerPixel;

                    // Bytes 0, 1 and 2 are read as blue, green and red, which matches a BGRA pixel
                    // layout; the Rec. 709 luma weights then give a value from 0 to 1.
                    var blue = pixelPtr[0];
                    var green = pixelPtr[1];
                    var red = pixelPtr[2];

                    var grayscale = (0.2126 * red + 0.7152 * green + 0.0722 * blue) / 255.0;

                    totalGrayscale += grayscale;
                    sampledPixelCount++;
                }
            }

            var averageGrayscale = sampledPixelCount > 0 ? totalGrayscale / sampledPixelCount : 0;
            grayscaleValues.Add(averageGrayscale);
        }

        return grayscaleValues;
    }

    /// <summary>
    /// Sums the absolute differences between neighbouring cell averages down the column, e.g. 0.2,
    /// 0.5, 0.4 gives 0.3 + 0.1 = 0.4.
    /// </summary>
    private double CalculateSmoothness(List<double> grayscaleValues)
    {
        var totalDifference = 0.0;

        for (int i = 1; i < grayscaleValues.Count; i++)
        {
            totalDifference += Math.Abs(grayscaleValues[i] - grayscaleValues[i - 1]);
        }

        return totalDifference;
    }


}

public class ColourGeneratorResult
{
    public ColourGeneratorResult(
        SKColor smoothest,
        SKColor darkest)
    {
        Smoothest = smoothest;
        Darkest = darkest;
    }

    public SKColor Smoothest { get; }
    public SKColor Darkest { get; }
}
