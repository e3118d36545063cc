/*
 * Starts the Avalonia app with the classic desktop lifetime, configuring App with platform
 * detection, trace logging and ReactiveUI.
 */
using Avalonia;
using Avalonia.ReactiveUI;

namespace DormeTia;

internal sealed class Program
{
    [STAThread]
    public static void Main(string[] args) => BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .LogToTrace()
            .UseReactiveUI();
}
