/*
 * Headless UI tests for the chart tools, channel export, presets, palette, theme and the about
 * window. Each test starts in evaluation over a fresh data folder. Persistence is checked with
 * Restart, which closes the program and starts a new one over the same data folder, so whatever
 * survives must have been written there. Dialog commands go through RunDialog with an edit
 * callback, and commands that ask for confirmation are started first and then answered by Confirm.
 * The update check is pointed through DORMETIA_UPDATE_FEED at a local HttpListener, and that
 * variable is restored once the test ends.
 */
using System.Net;
using System.Net.Sockets;
using System.Reactive.Threading.Tasks;
using System.Text;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.VisualTree;
using DormeTia.Core.Curves;
using DormeTia.Core.ImageCommands;
using DormeTia.Services;
using DormeTia.ViewModels;
using DormeTia.Views;
using SkiaSharp;
using static DormeTia.Tests.TestProgram;

namespace DormeTia.Tests;

/// <summary>
/// Charts, channel export, presets, palette, theme, about and updates.
/// </summary>
public class ToolsTests
{
    /// <summary>
    /// Grey with equal R, G and B; the value is cast to byte, so anything above 255 wraps around.
    /// </summary>
    private static SKColor Grey(int value) => new((byte)value, (byte)value, (byte)value);

    /// <summary>
    /// Localized text for a key, so assertions compare against the strings of the current language.
    /// </summary>
    private static string L(string key) => LocalizationManager.Instance[key];

    /// <summary>
    /// Turns a synchronous edit into the Func&lt;T, Task&gt; that RunDialog takes.
    /// </summary>
    private static Func<T, Task> Do<T>(Action<T> edit) => vm =>
    {
        edit(vm);
        return Task.CompletedTask;
    };

    /// <summary>
    /// Palette colours as Avalonia colours, in palette order.
    /// </summary>
    private static Color[] Colours(TestProgram program) =>
        program.ViewModel.Palette.Select(colour => colour.ColourBrush.Color).ToArray();

    /// <summary>
    /// The old program is disposed first, which closes its windows, before a new one starts over
    /// the same DataFolder; callers switch to the returned instance.
    /// </summary>
    private static async Task<TestProgram> Restart(TestProgram program)
    {
        program.Dispose();
        return await StartEvaluating(program.DataFolder);
    }

    /// <summary>
    /// Answers the confirmation window the job opens with OK or Cancel.
    /// </summary>
    private static async Task Confirm(TestProgram program, Task run, bool ok = true)
    {
        // Confirm finds the confirmation window, sets IsConfirmed to the answer and closes it, and
        // only then awaits the job's task, which cannot end while the window is open.
        var window = await program.Dialog<BasicConfirmationWindow>();
        ((BasicConfirmationWindowViewModel)window.DataContext!).IsConfirmed = ok;
        window.Close();
        await run;
    }

    [AvaloniaFact]
    public async Task CurveFromChart_OpensTheCurveToEdit_AndSavesItForTheCurvesList()
    {
        using var program = await StartEvaluating();
        // A 256 by 256 chart of 16 by 16 tiles where the tile in row r and column c has grey 16r +
        // c, for example 53 at row 3, column 5; read row by row, the tiles give every level from 0
        // to 255 once.
        await program.Open(256, 256, (x, y) => Grey(y / 16 * 16 + x / 16), "step chart.png");
        int[] input = null, output = null;

        await program.RunDialog(program.ViewModel.CurveFromChartCommand, Do<CurvesWindowViewModel>(vm =>
        {
            Assert.Equal((true, "Curve - step chart"), (vm.IsEditMode, vm.CustomCurveName));
            (input, output) = (vm.Input.ToArray(), vm.Output.ToArray());
        }));
        // The curve built from this ramp must stay within 12 of the identity at every level from 0
        // to 255.
        var lut = SplineInterpolation.CreateLUT(input, output);
        Assert.All(Enumerable.Range(0, 256), x => Assert.InRange(lut[x] - x, -12, 12));

        using var restarted = await Restart(program);
        await restarted.Open(8, 8, (_, _) => SKColors.Gray);
        // After the restart the saved curve must be listed with identical points; confirm is
        // false, so the dialog closes without applying anything.
        await restarted.RunDialog(restarted.ViewModel.CurvesCommand, Do<CurvesWindowViewModel>(vm =>
        {
            var saved = Assert.Single(vm.UserCurves, curve => curve.Name == "Curve - step chart");
            Assert.Equal(input, saved.Input);
            Assert.Equal(output, saved.Output);
        }), confirm: false);
    }

    [AvaloniaFact]
    public async Task ColourFromChart_AddsTheSmoothestAndTheDarkestColumnsColoursToThePalette()
    {
        using var program = await StartEvaluating();
        // Sixteen columns, each 16 pixels wide: column 5 is flat 128, column 13 rises 0, 2, ... 30
        // down the rows, and every other column rises 100, 109, ... 235.
        await program.Open(256, 256, (x, y) => Grey((x / 16) switch
        {
            5 => 128,
            13 => y / 16 * 2,
            _ => 100 + y / 16 * 9
        }), "tint chart.png");

        await program.RunDialog<CalibrateColourViewModel>(program.ViewModel.ColourFromChartCommand);

        Assert.Equal(new[] { Color.FromRgb(0, 31, 0), Color.FromRgb(30, 0, 24) }, Colours(program));
    }

    [AvaloniaFact]
    public async Task ExportChannels_WritesOneFilePerChannelIntoThePickedFolder()
    {
        using var program = await StartEvaluating();
        await program.Open(60, 40, (_, _) => new SKColor(200, 120, 40), "photo.png");
        var folder = TempFolder();
        program.Storage.Folders.Enqueue(folder);

        // The dialog's channel list fills in after it opens, so the edit waits until it holds
        // three entries before confirming.
        await program.RunDialog<ExportChannelsViewModel>(program.ViewModel.ExportChannelsCommand,
            vm => Until(() => vm.CurrentChannels.Count == 3));

        Assert.Equal(3, Directory.GetFiles(folder).Length);
        // Each file is named after the source with _R, _G or _B and holds that channel as grey;
        // for example, the R file must be grey 200 on more than half its pixels.
        foreach (var (letter, grey) in new[] { ('R', 200), ('G', 120), ('B', 40) })
        {
            using var bitmap = SKBitmap.Decode(Path.Combine(folder, $"photo_{letter}.png"));
            Assert.Equal((60, 40), (bitmap.Width, bitmap.Height));
            Assert.True(bitmap.Pixels.Count(pixel => pixel == Grey(grey)) > bitmap.Pixels.Length / 2);
        }
    }

    [AvaloniaFact]
    public async Task Presets_ReplayTheHistorysStepsAfterARestart_AndAreDeletedOnlyWhenConfirmed()
    {
        using var program = await StartEvaluating();
        // R is 4x and G is 8y, so within 60 by 30 they peak at 236 and 232 and fit in a byte.
        static SKColor Pattern(int x, int y) => new((byte)(x * 4), (byte)(y * 8), 90);
        await program.Open(60, 30, Pattern, "steps.png");
        var vm = program.ViewModel;
        await Run(vm.RotateCommand, 90f);
        await Run(vm.FlipCommand, FlipType.Vertical);
        vm.SelectedColor = Color.FromRgb(40, 0, 90);
        await Run(vm.MonotoneCommand);
        await program.RunDialog(vm.CurvesCommand, Do<CurvesWindowViewModel>(curves =>
        {
            curves.Input.Insert(1, 64);
            curves.Output.Insert(1, 150);
        }));
        // The result of the four steps, kept to compare against the preset's replay after the
        // restart.
        var (pixels, width, height) = (program.Shown.Mat.Pixels, program.Shown.Width, program.Shown.Height);

        await program.RunDialog(vm.CreatePresetCommand, Do<CreatePresetViewModel>(create => create.PresetName = "Toned"));
        Assert.Equal("Toned", Assert.Single(vm.Presets).Name);

        using var restarted = await Restart(program);
        var preset = Assert.Single(restarted.ViewModel.Presets);
        // The preset holds the four edit steps and not the opening entry.
        Assert.Equal(("Toned", 4), (preset.Name, preset.Commands.Count));
        await restarted.Open(60, 30, Pattern, "steps.png");
        await Run(restarted.ViewModel.ApplyPresetCommand, preset);

        Assert.Equal((width, height), (restarted.Shown.Width, restarted.Shown.Height));
        // Replaying on the same source must reproduce the exact pixels and size, and it adds one
        // history entry per command after the start.
        Assert.Equal(pixels, restarted.Shown.Mat.Pixels);
        Assert.Equal(new[] { null, typeof(RotateImageCommand), typeof(FlipImageCommand), typeof(MonotoneImageCommand),
            typeof(CurveImageCommand) }, restarted.ViewModel.HistoryItems.Select(history => history.CommandType));

        // Cancelling keeps the preset and confirming removes it; the third start shows the removal
        // reached the data folder.
        await Confirm(restarted, Run(restarted.ViewModel.DeletePresetCommand, preset), ok: false);
        Assert.Single(restarted.ViewModel.Presets);
        await Confirm(restarted, Run(restarted.ViewModel.DeletePresetCommand, preset));
        Assert.Empty(restarted.ViewModel.Presets);
        using var third = await Restart(restarted);
        Assert.Empty(third.ViewModel.Presets);
    }

    [AvaloniaFact]
    public async Task Palette_KeepsTheAddedColourAcrossRestarts_AndClearsWhenConfirmed()
    {
        using var program = await StartEvaluating();
        var colour = Color.FromRgb(12, 34, 56);
        program.ViewModel.SelectedColor = colour;
        await Run(program.ViewModel.AddToPaletteCommand);
        Assert.Equal(new[] { colour }, Colours(program));

        using var restarted = await Restart(program);
        Assert.Equal(new[] { colour }, Colours(restarted));
        await Confirm(restarted, Run(restarted.ViewModel.ClearPaletteCommand));
        Assert.Empty(restarted.ViewModel.Palette);

        using var third = await Restart(restarted);
        Assert.Empty(third.ViewModel.Palette);
    }

    [AvaloniaFact]
    public async Task Theme_IsAppliedAndComesBackAtTheNextStart()
    {
        // Not a using declaration, since Restart replaces the program in the loop and disposes the
        // previous one; the last one is disposed by hand.
        var program = await StartEvaluating();
        foreach (var theme in new[] { ThemeVariant.Light, ThemeVariant.Dark })
        {
            await Run(program.ViewModel.SetThemeCommand, theme);
            Assert.Equal(theme, Application.Current!.RequestedThemeVariant);
            // Resetting to Default before the restart means the theme seen afterwards must come
            // from saved settings.
            Application.Current.RequestedThemeVariant = ThemeVariant.Default;
            program = await Restart(program);
            Assert.Equal(theme, Application.Current.RequestedThemeVariant);
        }

        program.Dispose();
    }

    private static int FreePort()
    {
        // Port 0 lets the system pick an unused port; the listener is stopped at once so the
        // number can be used again.
        var socket = new TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        var port = ((IPEndPoint)socket.LocalEndpoint).Port;
        socket.Stop();
        return port;
    }

    /// <summary>
    /// Points the update feed at a local server that answers every request with the version, or
    /// with 404 without one.
    /// </summary>
    private static HttpListener ServeFeed(System.Version version = null)
    {
        var listener = new HttpListener();
        var address = $"http://localhost:{FreePort()}/";
        listener.Prefixes.Add(address);
        listener.Start();
        Environment.SetEnvironmentVariable("DORMETIA_UPDATE_FEED", address);
        // The body is JSON with the Major, Minor, Build and Revision fields of the given version.
        var body = version is null ? null : Encoding.UTF8.GetBytes(JsonSerializer.Serialize(
            new { version.Major, version.Minor, version.Build, version.Revision }));
        // The background loop answers each request until the listener is disposed at the end of
        // the caller's using block; the task is discarded, so its outcome is never observed.
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                if (body is null) context.Response.StatusCode = 404;
                else await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
        });
        return listener;
    }

    [AvaloniaFact]
    public async Task About_ShowsTheVersion_AndTheUpdateCheckTellsErrorLatestOrNew()
    {
        using var program = await StartEvaluating();
        var feed = Environment.GetEnvironmentVariable("DORMETIA_UPDATE_FEED");
        try
        {
            var about = Wait(program.ViewModel.AboutCommand.Execute().ToTask());
            var window = await program.Dialog<AboutWindow>();
            var vm = (AboutWindowViewModel)window.DataContext!;
            var texts = window.GetVisualDescendants().OfType<TextBlock>()
                .Select(block => block.Text ?? string.Concat(block.Inlines!.OfType<Run>().Select(run => run.Text)));
            Assert.Contains(texts, text => text.Contains("1.0.0.0") && !text.Contains('{'));

            // A free port with nothing listening, so the check fails to connect, reports the error
            // and offers no download.
            Environment.SetEnvironmentVariable("DORMETIA_UPDATE_FEED", $"http://localhost:{FreePort()}/");
            await Run(vm.CheckForUpdateCommand);
            Assert.Equal((L("About_UpdateError"), false), (vm.UpdateMessage, vm.IsDownload));
            // A feed that answers 404 must also be reported as an error.
            using (ServeFeed())
                await Run(vm.CheckForUpdateCommand);
            Assert.Equal(L("About_UpdateError"), vm.UpdateMessage);
            using (ServeFeed(new System.Version(0, 1, 0, 0)))
                await Run(vm.CheckForUpdateCommand);
            Assert.Equal((L("About_LatestVersion"), false), (vm.UpdateMessage, vm.IsDownload));
            using (ServeFeed(new System.Version(9, 0, 0, 0)))
                await Run(vm.CheckForUpdateCommand);
            Assert.Equal((L("About_NewVersionAvailable"), true), (vm.UpdateMessage, vm.IsDownload));

            // Raising Click on the Download button stands in for a press, and an UpdateWindow
            // owned by the about window is expected.
            window.GetVisualDescendants().OfType<Button>().Single(button => Equals(button.Content, L("About_Download")))
                .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            await Until(() => window.OwnedWindows.OfType<UpdateWindow>().Any(update => update.IsVisible));
            window.Close();
            await about;
        }
        finally
        {
            // The variable is restored even when an assertion fails, so later tests do not use a
            // feed address from this one.
            Environment.SetEnvironmentVariable("DORMETIA_UPDATE_FEED", feed);
        }
    }
}
