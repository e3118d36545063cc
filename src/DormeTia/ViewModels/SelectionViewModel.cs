/*
 * Holds a selection rectangle's visibility, position and size as bindable properties; each raises
 * a notification only when its value actually changes.
 */
using ReactiveUI;

namespace DormeTia.ViewModels;

public class SelectionViewModel : ViewModelBase
{
    private double _height;
    private bool _isVisible;
    private double _width;
    private double _x;
    private double _y;

    public bool IsVisible
    {
        get => _isVisible;
        set => this.RaiseAndSetIfChanged(ref _isVisible, value);
    }

    /// <summary>
    /// No setter clamps or validates, so negative or zero sizes are stored as given.
    /// </summary>
    public double X
    {
        get => _x;
        set => this.RaiseAndSetIfChanged(ref _x, value);
    }

    public double Y
    {
        get => _y;
        set => this.RaiseAndSetIfChanged(ref _y, value);
    }

    public double Width
    {
        get => _width;
        set => this.RaiseAndSetIfChanged(ref _width, value);
    }

    public double Height
    {
        get => _height;
        set => this.RaiseAndSetIfChanged(ref _height, value);
    }
}
