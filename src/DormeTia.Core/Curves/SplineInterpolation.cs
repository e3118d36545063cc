namespace DormeTia.Core.Curves;

public static class SplineInterpolation
{
    /// <summary>
    /// A 256-entry table from a monotone cubic spline (Fritsch–Carlson) through the points ordered
    /// by input, so the curve never overshoots between its points. Points that share an input are
    /// merged into their mean output; the table is flat beyond the end points and clamped to 0..255.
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

        var slopes = GetSlopes(points);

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
                var t = (x - x0) / h;
                y = (2 * t * t * t - 3 * t * t + 1) * y0 + (t * t * t - 2 * t * t + t) * h * slopes[segment] +
                    (-2 * t * t * t + 3 * t * t) * y1 + (t * t * t - t * t) * h * slopes[segment + 1];
            }

            lut[x] = (byte)Math.Clamp(Math.Round(y), 0, 255);
        }

        return lut;
    }

    /// <summary>
    /// The tangent at each point: zero where the curve turns, else a weighted harmonic mean of the
    /// slopes on either side.
    /// </summary>
    private static double[] GetSlopes((double X, double Y)[] points)
    {
        var n = points.Length;
        var slopes = new double[n];
        if (n < 2) return slopes;

        var secants = new double[n - 1];
        for (var i = 0; i < n - 1; i++)
            secants[i] = (points[i + 1].Y - points[i].Y) / (points[i + 1].X - points[i].X);

        slopes[0] = secants[0];
        slopes[n - 1] = secants[n - 2];
        for (var i = 1; i < n - 1; i++)
        {
            if (secants[i - 1] * secants[i] <= 0) continue;

            var before = points[i].X - points[i - 1].X;
            var after = points[i + 1].X - points[i].X;
            var weightBefore = 2 * after + before;
            var weightAfter = after + 2 * before;
            slopes[i] = (weightBefore + weightAfter) / (weightBefore / secants[i - 1] + weightAfter / secants[i]);
        }

        return slopes;
    }
}
