/*
 * Holds one curve as an id, a display name, matching input and output point arrays and optional
 * ACV bytes; the arrays are stored as passed.
 */
namespace DormeTia.Core.Curves;

public class Curve
{
    public Curve(
        Guid id,
        string name,
        int[] input,
        int[] output,
        byte[]? acvData = null
    )
    {
        Id = id;
        Name = name;
        Input = input;
        Output = output;
        AcvData = acvData;
    }

    public Guid Id { get; }
    public string Name { get; }
    public int[] Input { get; }
    public int[] Output { get; }
    public byte[]? AcvData { get; }
}
