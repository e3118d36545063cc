/*
 * Opens a window for each supported view model. A type switch maps the view model to its window,
 * passing it either to the window's constructor or as its DataContext. The error and confirmation
 * helpers build their view model and show it; the confirmation helper then reads the answer back
 * from it. A dialog is modal over the desktop main window when one exists, and is shown
 * non-modally otherwise.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using DormeTia.ViewModels;
using DormeTia.Views;

namespace DormeTia.Services;

public class DialogService : IDialogService
{
    /// <summary>
    /// The switch matches the runtime type of viewModel. Any other type throws ArgumentException
    /// before a window is created.
    /// </summary>
    public async Task ShowDialogAsync<TViewModel>(TViewModel viewModel) where TViewModel : class
    {
        // Factory for on-demand window creation:
        Window window = viewModel switch
        {
            LevelsViewModel levelsVm => new LevelsWindow(levelsVm),
            ImageInfoViewModel imageInfoVm => new ImageInfoWindow { DataContext = imageInfoVm },
            BorderViewModel borderVm => new BorderWindow(borderVm),
            CalibrateColourViewModel calibrateColourVm => new CalibrateColourWindow { DataContext = calibrateColourVm },
            CurvesWindowViewModel curvesVm => new CurvesWindow(curvesVm),
            BasicConfirmationWindowViewModel basicConfirmationVm => new BasicConfirmationWindow { DataContext = basicConfirmationVm },
            ExportChannelsViewModel exportChannelsVm => new ExportChannelsWindow { DataContext = exportChannelsVm },
            ContrastBrightnessViewModel contrastBrightnessVm => new ContrastBrightnessWindow(contrastBrightnessVm),
            ResizeWindowViewModel resizeVm => new ResizeWindow { DataContext = resizeVm },
            CreatePresetViewModel createPresetVm => new CreatePresetWindow { DataContext = createPresetVm },
            ErrorWindowViewModel errorVm => new ErrorWindow { DataContext = errorVm },
            AboutWindowViewModel aboutVm => new AboutWindow { DataContext = aboutVm },
            _ => throw new ArgumentException("No window registered for view model type " + typeof(TViewModel).Name)
        };

        var mainWindow = GetMainWindow();

        // Show returns at once, so without a main window the await finishes while the window is
        // still open.
        if (mainWindow is not null)
            await window.ShowDialog(mainWindow);
        else
            window.Show();
    }

    public async Task ShowErrorAsync(string message)
    {
        var vm = new ErrorWindowViewModel(message);
        await ShowDialogAsync(vm);
    }

    public async Task<bool> ShowConfirmAsync(string title, string message)
    {
        var vm = new BasicConfirmationWindowViewModel(title, message);
        await ShowDialogAsync(vm);

        // This is read once ShowDialogAsync completes, which is after the dialog closes only when
        // a main window exists.
        return vm.IsConfirmed;
    }

    public async Task LaunchUriAsync(string uri)
    {
        var mainWindow = GetMainWindow();

        // The Uri is parsed only when a main window exists; otherwise nothing is launched and no
        // error is raised.
        if (mainWindow is not null)
            await mainWindow.Launcher.LaunchUriAsync(new Uri(uri));
    }

    /// <summary>
    /// Returns null when there is no current Application or when its lifetime is not the classic
    /// desktop one.
    /// </summary>
    private Window GetMainWindow() =>
        Avalonia.Application.Current?.ApplicationLifetime
            is IClassicDesktopStyleApplicationLifetime desktop
            ? desktop.MainWindow
            : null;
}
