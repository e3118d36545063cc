using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using System.Reactive;
using System.Reflection;
using System.Reactive.Threading.Tasks;
using ReactiveUI;
using DormeTia.Core;
using DormeTia.Tests;
using DormeTia.ViewModels;
using DormeTia.Views;
using SkiaSharp;

[assembly: AvaloniaTestApplication(typeof(TestProgram))]

namespace DormeTia.Tests;

/// <summary>
/// The program as App joins it, over its own data folder, with the main window shown as the
/// desktop's main window and the pickers answered by the test.
/// </summary>
public sealed class TestProgram : IDisposable
{
    /// <summary>
    /// A desktop lifetime, as the program runs in, so that dialogs open over the main window; the
    /// program's own data goes to a temporary folder.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", TempFolder());
        var builder = AppBuilder.Configure<App>()
            .UseSkia()
            .UseReactiveUI()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
        // What SetupWithLifetime would do, since the test framework runs the setup itself.
        typeof(AppBuilder).GetField("_lifetime", BindingFlags.NonPublic | BindingFlags.Instance)!
            .SetValue(builder, new ClassicDesktopStyleApplicationLifetime { ShutdownMode = ShutdownMode.OnExplicitShutdown });
        return builder;
    }

    public static string LicenceServer =>
        Environment.GetEnvironmentVariable("DORMETIA_LICENCE_SERVER") ?? "http://localhost:5055";

    public TestProgram(string dataFolder = null)
    {
        DataFolder = dataFolder ?? TempFolder();
        Window = App.CreateMainWindow(DataFolder, LicenceServer);
        ViewModel = (MainWindowViewModel)Window.DataContext!;
        ViewModel.StorageProvider = Storage.Provider;
        ((ClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!).MainWindow = Window;
        Window.Show();
    }

    public string DataFolder { get; }
    public MainWindow Window { get; }
    public MainWindowViewModel ViewModel { get; }
    public TestStorage Storage { get; } = TestStorage.Create();

    public static string TempFolder() => Directory.CreateDirectory(
        Path.Combine(Path.GetTempPath(), "dormetia-" + Guid.NewGuid().ToString("N"))).FullName;

    /// <summary>
    /// Starts as a user does: dismisses the activation window with Continue Evaluation.
    /// </summary>
    public static async Task<TestProgram> StartEvaluating(string dataFolder = null)
    {
        var program = new TestProgram(dataFolder);
        var activation = await program.Dialog<ActivationWindow>();
        ((ActivationWindowViewModel)activation.DataContext!).ContinueEvaluationCommand.Execute(activation).Subscribe();
        await Until(() => !activation.IsVisible);
        return program;
    }

    /// <summary>
    /// Writes a PNG of the given pixels and opens it through File > Open.
    /// </summary>
    public async Task Open(int width, int height, Func<int, int, SKColor> colourAt, string name = "picture.png")
    {
        using var bitmap = new SKBitmap(width, height);
        bitmap.Pixels = Enumerable.Range(0, width * height).Select(i => colourAt(i % width, i / width)).ToArray();
        var path = Path.Combine(TempFolder(), name);
        await File.WriteAllBytesAsync(path, bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
        await OpenFile(path);
    }

    public async Task OpenFile(string path)
    {
        Storage.Files.Enqueue(path);
        await Run(ViewModel.OpenCommand);
    }

    public DnsImage Shown => ViewModel.CurrentImage;

    /// <summary>
    /// Runs a command to its end, pumping the dispatcher meanwhile.
    /// </summary>
    public static Task Run<TParam, TResult>(ReactiveCommand<TParam, TResult> command, TParam parameter = default) =>
        Wait(command.Execute(parameter).ToTask());

    public static async Task Wait(Task task)
    {
        await Until(() => task.IsCompleted);
        await task;
    }

    /// <summary>
    /// Starts a command that opens a dialog, lets the test edit the dialog's view model, then
    /// confirms it the way its OK button does (or closes it), and waits for the command's end.
    /// </summary>
    public async Task RunDialog<TViewModel>(ReactiveCommand<Unit, Unit> command, Func<TViewModel, Task> edit = null,
        bool confirm = true) where TViewModel : ConfirmViewModelBase
    {
        var run = command.Execute().ToTask();
        var dialog = await Dialog<Window>();
        var viewModel = (TViewModel)dialog.DataContext!;
        if (edit is not null) await edit(viewModel);
        viewModel.IsConfirmed = confirm;
        dialog.Close();
        await Wait(run);
    }

    public async Task<TWindow> Dialog<TWindow>() where TWindow : Window
    {
        await Until(() => Window.OwnedWindows.OfType<TWindow>().Any(w => w.IsVisible));
        return Window.OwnedWindows.OfType<TWindow>().Last(w => w.IsVisible);
    }

    public static async Task Until(Func<bool> condition)
    {
        for (var i = 0; i < 1000 && !condition(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(10);
        }

        Assert.True(condition(), "timed out");
    }

    public void Dispose()
    {
        foreach (var owned in Window.OwnedWindows.ToList()) owned.Close();
        Window.Close();
    }
}
