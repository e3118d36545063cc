/*
 * Applies the Avalonia theme variant and saves the choice under the theme key through the data
 * repository; Initialize reads it back. Nothing is applied when no Application exists, and Dark is
 * the fallback.
 */
using System.Threading.Tasks;
using Avalonia.Styling;
using DormeTia.Core;
using DormeTia.Core.IO;

namespace DormeTia.Services;

public class ThemeService : IThemeService
{
    private readonly IDataRepository _dataRepository;

    public ThemeService(IDataRepository dataRepository)
    {
        _dataRepository = dataRepository;
    }

    public ThemeVariant CurrentTheme => Avalonia.Application.Current?.RequestedThemeVariant ?? ThemeVariant.Dark;

    public async Task SetThemeAsync(ThemeVariant theme)
    {
        if (Avalonia.Application.Current != null)
        {
            Avalonia.Application.Current.RequestedThemeVariant = theme;

            // Save the theme preference
            await _dataRepository.SaveDataAsync(theme.ToString(), DataStorageKeys.Theme);
        }
    }

    public void Initialize()
    {
        string savedTheme = _dataRepository.LoadData<string>(DataStorageKeys.Theme);
        if (string.IsNullOrEmpty(savedTheme))
        {
            // Apply the default theme when none was saved
            if (Avalonia.Application.Current != null)
                Avalonia.Application.Current.RequestedThemeVariant = ThemeVariant.Dark;
            return;
        }
        
        // Else, apply the saved theme
        if (Avalonia.Application.Current != null)
            Avalonia.Application.Current.RequestedThemeVariant = savedTheme == "Light" ? ThemeVariant.Light : ThemeVariant.Dark;
    }
}
