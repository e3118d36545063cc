using Avalonia.Media;

namespace DormeTia.Views;

/// <summary>
/// Stands in the main window's indicator list while a command runs.
/// </summary>
public class BackgroundProcessIndicator(string indicatorText)
{
    public IBrush IndicatorBrush { get; } = Brushes.Orange;
    public string IndicatorText { get; } = indicatorText;
}
