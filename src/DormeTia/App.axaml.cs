using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using DormeTia.Core.ChannelExport;
using DormeTia.Core.Curves;
using DormeTia.Core.ImageCommandProcessors;
using DormeTia.Core.IO;
using DormeTia.Core.Processing;
using DormeTia.IO;
using DormeTia.Licencing;
using DormeTia.Services;
using DormeTia.ViewModels;
using DormeTia.Views;

namespace DormeTia;

public partial class App : Application
{
    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var dataFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData,
                    Environment.SpecialFolderOption.Create), "DormeTia");
            desktop.MainWindow = CreateMainWindow(dataFolder,
                Environment.GetEnvironmentVariable("DORMETIA_LICENCE_SERVER"));
        }

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// Creates the program's services over the data folder and joins them to the main window.
    /// Unless the licence server grants the kept activation again, the activation window opens over
    /// the main window once it shows.
    /// </summary>
    public static MainWindow CreateMainWindow(string dataFolder, string? licenceServer)
    {
        var dataRepository = new JsonDataRepository(dataFolder);
        var themeService = new ThemeService(dataRepository);
        themeService.Initialize();

        var curvesProvider = new CurvesProvider(Path.Combine(dataFolder, "Curves"));
        var commandBus = new CommandBus()
            .Register(new AddBorderCommandProcessor())
            .Register(new ContrastCommandProcessor())
            .Register(new CreateRa4NegativeCommandProcessor())
            .Register(new CropImageCommandProcessor())
            .Register(new CurveCommandProcessor(curvesProvider))
            .Register(new DesaturateCommandProcessor())
            .Register(new FlipImageCommandProcessor())
            .Register(new InvertImageCommandProcessor())
            .Register(new LevelsCommandProcessor())
            .Register(new MonotoneCommandProcessor())
            .Register(new ResizeCommandProcessor())
            .Register(new RotateImageCommandProcessor());

        var licenseVerifier = new LicenseVerifier(dataRepository, licenceServer);
        var viewModel = new MainWindowViewModel(commandBus, new FileManager(licenseVerifier, new SkiaFileConverter()),
            new DialogService(), curvesProvider, new CurveGenerator(commandBus), new ColourGenerator(commandBus),
            new ChannelSplitter(), new PaletteService(dataRepository), new PresetService(dataRepository),
            themeService);

        var mainWindow = new MainWindow { DataContext = viewModel };
        viewModel.StorageProvider = mainWindow.StorageProvider;
        mainWindow.Opened += async (_, _) =>
        {
            if (await licenseVerifier.VerifyStoredActivationAsync()) return;

            await new ActivationWindow { DataContext = new ActivationWindowViewModel(licenseVerifier) }
                .ShowDialog(mainWindow);
            if (!licenseVerifier.IsActivated)
                viewModel.Notifications.Add(
                    new NotificationViewModel(LocalizationManager.Instance["EvaluationNotification"], true));
        };

        return mainWindow;
    }
}
