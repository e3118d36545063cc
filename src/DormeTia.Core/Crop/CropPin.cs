namespace DormeTia.Core.Crop;

/// <summary>
/// The side or corner of an image that a crop keeps.
/// </summary>
public enum CropPin
{
    TopLeft,
    Top,
    TopRight,
    Left,
    Middle,
    Right,
    BottomLeft,
    Bottom,
    BottomRight
}
