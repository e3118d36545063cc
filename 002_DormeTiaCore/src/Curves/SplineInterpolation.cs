namespace DormeTia.Core.Curves;

public static class SplineInterpolation
{
    /// <summary>
    /// A 256-entry table from a natural cubic spline through the points ordered by input. Points
    /// that share an input are merged into their mean output; the table is flat beyond the end
    /// points and clamped to 0..255.
    /// </summary>
    public static byte[] CreateLUT(int[] input, int[] output)
    {
        var points = input.Zip(output)
            .GroupBy(point => point.First)
            .OrderBy(group => group.Key)
            .Select(group => (X: (double)group.Key, Y: group.Average(point => point.Second)))
            .ToArray();

        var lut = new byte[256];
        if (points.Length == 0) return lut;

        var secondDerivatives = GetSecondDerivatives(points);

        var segment = 0;
        for (var x = 0; x < 256; x++)
        {
            double y;
            if (x <= points[0].X)
            {
                y = points[0].Y;
            }
            else if (x >= points[^1].X)
            {
                y = points[^1].Y;
            }
            else
            {
                while (x > points[segment + 1].X) segment++;

                var (x0, y0) = points[segment];
                var (x1, y1) = points[segment + 1];
                var h = x1 - x0;
                var a = (x1 - x) / h;
                var b = (x - x0) / h;
                y = a * y0 + b * y1 + ((a * a * a - a) * secondDerivatives[segment] +
                                       (b * b * b - b) * secondDerivatives[segment + 1]) * h * h / 6;
            }

            lut[x] = (byte)Math.Clamp(Math.Round(y), 0, 255);
        }

        return lut;
    }

    /// <summary>
    /// Solves the tridiagonal system of a natural spline, whose second derivative is 0 at both
    /// ends.
    /// </summary>
    private static double[] GetSecondDerivatives((double X, double Y)[] points)
    {
        var n = points.Length;
        var result = new double[n];
        if (n < 3) return result;

        var upper = new double[n];
        for (var i = 1; i < n - 1; i++)
        {
            var sigma = (points[i].X - points[i - 1].X) / (points[i + 1].X - points[i - 1].X);
            var p = sigma * result[i - 1] + 2;
            result[i] = (sigma - 1) / p;
            var slopeChange = (points[i + 1].Y - points[i].Y) / (points[i + 1].X - points[i].X) -
                              (points[i].Y - points[i - 1].Y) / (points[i].X - points[i - 1].X);
            upper[i] = (6 * slopeChange / (points[i + 1].X - points[i - 1].X) - sigma * upper[i - 1]) / p;
        }

        result[n - 1] = 0;
        for (var i = n - 2; i >= 0; i--)
            result[i] = result[i] * result[i + 1] + upper[i];

        return result;
    }
}
