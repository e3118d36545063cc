namespace DormeTia.Models;

/// <summary>
/// A version as published in the update feed, e.g. {"Major":1,"Minor":1,"Build":0,"Revision":0}.
/// </summary>
public class Version
{
    public int Major { get; set; }
    public int Minor { get; set; }
    public int Build { get; set; }
    public int Revision { get; set; }
}
