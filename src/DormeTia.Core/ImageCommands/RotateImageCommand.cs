namespace DormeTia.Core.ImageCommands;

/// <summary>
/// The angle in degrees, clockwise.
/// </summary>
public class RotateImageCommand(DnsImage dnsImage, float rotationAngle) : ImageCommand(dnsImage)
{
    public float RotationAngle { get; } = rotationAngle;
}
