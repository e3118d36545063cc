/*
 * Contract for the application's theme: the current variant, an initialization step, and
 * asynchronous theme changes.
 */
using Avalonia.Styling;

namespace DormeTia.Services;

public interface IThemeService
{
    ThemeVariant CurrentTheme { get; }

    void Initialize();
    
    Task SetThemeAsync(ThemeVariant theme);
}
