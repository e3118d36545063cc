namespace DormeTia.Core.Curves;

public static class CurveSimplifier
{
    /// <summary>
    /// Drops the points that lie within the tolerance of the line through the points kept around
    /// them; both ends are always kept. Since a curve is drawn as a spline through its points, points
    /// are then put back where that spline strays from the one through all the points by more than
    /// the tolerance (and a level of rounding).
    /// </summary>
    public static (int[] Input, int[] Output) Simplify(int[] input, int[] output, double tolerance)
    {
        if (input.Length < 3) return (input.ToArray(), output.ToArray());

        var keep = new bool[input.Length];
        keep[0] = keep[^1] = true;
        MarkKept(input, output, 0, input.Length - 1, tolerance, keep);

        var target = SplineInterpolation.CreateLUT(input, output);
        while (true)
        {
            var indices = Enumerable.Range(0, input.Length).Where(i => keep[i]).ToArray();
            var (keptInput, keptOutput) = (indices.Select(i => input[i]).ToArray(), indices.Select(i => output[i]).ToArray());
            var lut = SplineInterpolation.CreateLUT(keptInput, keptOutput);
            var worst = Enumerable.Range(0, 256).MaxBy(x => Math.Abs(lut[x] - target[x]));
            var dropped = Enumerable.Range(0, input.Length).Where(i => !keep[i]).ToArray();

            if (Math.Abs(lut[worst] - target[worst]) <= tolerance + 1 || dropped.Length == 0)
                return (keptInput, keptOutput);

            keep[dropped.MinBy(i => Math.Abs(input[i] - worst))] = true;
        }
    }

    private static void MarkKept(int[] input, int[] output, int first, int last, double tolerance, bool[] keep)
    {
        var farthest = -1;
        var farthestDistance = tolerance;

        for (var i = first + 1; i < last; i++)
        {
            var distance = DistanceToLine(input[i], output[i], input[first], output[first], input[last], output[last]);
            if (distance > farthestDistance)
            {
                farthestDistance = distance;
                farthest = i;
            }
        }

        if (farthest < 0) return;

        keep[farthest] = true;
        MarkKept(input, output, first, farthest, tolerance, keep);
        MarkKept(input, output, farthest, last, tolerance, keep);
    }

    private static double DistanceToLine(double x, double y, double x1, double y1, double x2, double y2)
    {
        var dx = x2 - x1;
        var dy = y2 - y1;
        var length = Math.Sqrt(dx * dx + dy * dy);

        return length == 0
            ? Math.Sqrt((x - x1) * (x - x1) + (y - y1) * (y - y1))
            : Math.Abs(dy * (x - x1) - dx * (y - y1)) / length;
    }
}
