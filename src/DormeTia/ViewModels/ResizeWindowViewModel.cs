/*
 * Keeps the requested size in the selected unit and converts it to pixels on demand. The aspect
 * ratio is fixed from the original pixel size at construction. Only Width drives Height; setting
 * Height leaves Width alone. A unit change goes through pixels: both sides are read as pixels
 * under the old unit, then divided by the new unit's pixels per unit. Resolution only matters for
 * centimetres and inches, and changing it converts nothing already entered.
 */
using System.Reactive;
using DormeTia.Core.Crop;
using DormeTia.Services;
using ReactiveUI;

namespace DormeTia.ViewModels;

/// <summary>
/// The new size in the chosen unit; PixelWidth and PixelHeight turn it into pixels with the
/// resolution in pixels per inch.
/// </summary>
public class ResizeWindowViewModel : ConfirmViewModelBase
{
    private readonly double _aspectRatio;
    private double _height;
    private bool _keepAspectRatio = true;
    private int _resolution = 300;
    private string _selectedUnit;
    private double _width;

    public ResizeWindowViewModel(int pixelWidth, int pixelHeight)
    {
        _aspectRatio = (double)pixelWidth / pixelHeight;
        Units =
        [
            LocalizationManager.Instance["Unit_Pixels"],
            LocalizationManager.Instance["Unit_Centimetres"],
            LocalizationManager.Instance["Unit_Inches"]
        ];
        _selectedUnit = Units[0];
        _width = pixelWidth;
        _height = pixelHeight;
        // Enum.Parse throws for a name that is not a CropPin member. The dialog's "Left" becomes
        // CropPin.Left.
        AnchorCommand = ReactiveCommand.Create((string anchor) => { Anchor = Enum.Parse<CropPin>(anchor); });
    }

    public List<string> Units { get; }

    public CropPin Anchor { get; private set; } = CropPin.Middle;

    public ReactiveCommand<string, Unit> AnchorCommand { get; }

    public double Width
    {
        get => _width;
        set
        {
            this.RaiseAndSetIfChanged(ref _width, value);
            // For a 200×100 image the ratio is 2, so Width 100 gives Height 50. Rounding to two
            // places keeps centimetre and inch values readable.
            if (KeepAspectRatio) Height = Math.Round(value / _aspectRatio, 2);
        }
    }

    public double Height
    {
        get => _height;
        set => this.RaiseAndSetIfChanged(ref _height, value);
    }

    public bool KeepAspectRatio
    {
        get => _keepAspectRatio;
        set
        {
            this.RaiseAndSetIfChanged(ref _keepAspectRatio, value);
            if (value) Height = Math.Round(Width / _aspectRatio, 2);
        }
    }

    public int Resolution
    {
        get => _resolution;
        set => this.RaiseAndSetIfChanged(ref _resolution, value);
    }

    /// <summary>
    /// A change of unit converts the width and height into the new unit.
    /// </summary>
    public string SelectedUnit
    {
        get => _selectedUnit;
        set
        {
            if (value is null) return;
            // Both pixel sizes are read before the unit changes, because PixelsPerUnit follows
            // SelectedUnit. For example, 600 px at 300 ppi becomes 600 / (300 / 2.54) ≈ 5.08 cm.
            var pixelWidth = PixelWidth;
            var pixelHeight = PixelHeight;
            this.RaiseAndSetIfChanged(ref _selectedUnit, value);
            _width = Math.Round(pixelWidth / PixelsPerUnit, 2);
            Height = Math.Round(pixelHeight / PixelsPerUnit, 2);
            this.RaisePropertyChanged(nameof(Width));
        }
    }

    public int PixelWidth => (int)Math.Round(Width * PixelsPerUnit);

    public int PixelHeight => (int)Math.Round(Height * PixelsPerUnit);

    /// <summary>
    /// The index follows the order of Units: 0 is pixels, 1 centimetres, 2 inches. An unknown unit
    /// gives -1 and falls back to 1, as for pixels.
    /// </summary>
    private double PixelsPerUnit => Units.IndexOf(SelectedUnit) switch
    {
        1 => Resolution / 2.54,
        2 => Resolution,
        _ => 1
    };
}
