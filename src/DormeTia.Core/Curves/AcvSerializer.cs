/*
 * Converts a curve's paired input and output points to and from a flat run of 16-bit big-endian
 * values. The layout is a header of three shorts, namely 4, 1 and the point count, followed by one
 * output/input pair per point. Serialize and Deserialize mirror each other, so output comes before
 * input in both, and every value passes through ReverseIfLittleEndian before it is written or
 * after it is read.
 */
namespace DormeTia.Core.Curves;

public static class AcvSerializer
{
    public static byte[] Serialize(int[] input, int[] output)
    {
        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream);

        // BinaryWriter writes little-endian, so swapping first leaves big-endian bytes in the
        // stream: on a little-endian machine 4 is 04 00, and after reversing it is written as 00
        // 04.
        writer.Write(((short)4).ReverseIfLittleEndian());
        writer.Write(((short)1).ReverseIfLittleEndian());
        writer.Write(((short)input.Length).ReverseIfLittleEndian());

        for (var i = 0; i < input.Length; i++)
        {
            writer.Write(((short)output[i]).ReverseIfLittleEndian());
            writer.Write(((short)input[i]).ReverseIfLittleEndian());
        }

        return stream.ToArray();
    }

    public static (int[] Input, int[] Output) Deserialize(byte[] data)
    {
        using var stream = new MemoryStream(data);
        using var reader = new BinaryReader(stream);

        var version = reader.ReadInt16().ReverseIfLittleEndian();
        var subVersion = reader.ReadInt16().ReverseIfLittleEndian();
        var pointsCount = reader.ReadInt16().ReverseIfLittleEndian();

        var inputPoints = new int[pointsCount];
        var outputPoints = new int[pointsCount];

        for (var i = 0; i < pointsCount; i++)
        {
            outputPoints[i] = reader.ReadInt16().ReverseIfLittleEndian();
            inputPoints[i] = reader.ReadInt16().ReverseIfLittleEndian();
        }

        return (inputPoints, outputPoints);
    }

    private static byte[] ReverseIfLittleEndian(this byte[] bytes)
    {
        if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
        return bytes;
    }

    private static short ReverseIfLittleEndian(this short value)
    {
        if (BitConverter.IsLittleEndian)
        {
            var bytes = BitConverter.GetBytes(value);
            Array.Reverse(bytes);
            return BitConverter.ToInt16(bytes, 0);
        }
        return value;
    }
}
