/*
 * Headless UI tests that start the real program through TestProgram and drive it the way a user
 * would, covering activation at start-up, opening, saving and the image information window. Each
 * test gets a program over its own new temporary data folder. The test then either works with the
 * activation window or dismisses it with StartEvaluating before touching an image. Files reach the
 * open and save pickers as paths queued on the test storage before the command runs. A command
 * that raises a dialog is started without being awaited, the dialog is found, read and closed, and
 * only then is the command's task awaited.
 */
using Avalonia.Headless.XUnit;
using DormeTia.Services;
using DormeTia.ViewModels;
using DormeTia.Views;
using SkiaSharp;
using System.Reactive.Threading.Tasks;
using static DormeTia.Tests.TestProgram;

namespace DormeTia.Tests;

/// <summary>
/// The start behind the activation check, opening, saving and the image's information.
/// </summary>
public class StartAndFileTests
{
    /// <summary>
    /// Pixel colour for the test images: columns 0 to 39 are pure red and every later column is
    /// blue (0, 0, 200), so an 80-wide image splits into two equal halves.
    /// </summary>
    private static SKColor Stripes(int x, int y) => x < 40 ? SKColors.Red : new SKColor(0, 0, 200);

    [AvaloniaFact]
    public async Task Start_WithoutActivation_OpensTheActivationWindowOverTheMainWindow()
    {
        // The data folder is new and empty, so there is no Activation.json and the activation
        // window is expected at start.
        using var program = new TestProgram();

        // Dialog pumps the dispatcher until a visible ActivationWindow owned by the main window
        // appears, and fails after about 1000 tries of 10 ms.
        var activation = await program.Dialog<ActivationWindow>();

        Assert.True(program.Window.IsVisible);
        Assert.True(activation.IsVisible);
    }

    [AvaloniaFact]
    public async Task Activate_IsRefusedByTheLicenceServerAndTheWindowStays()
    {
        using var program = new TestProgram();
        var activation = await program.Dialog<ActivationWindow>();
        var viewModel = (ActivationWindowViewModel)activation.DataContext!;

        // The first attempt is made with empty email and key, and it must give the same error text
        // as the filled-in attempt below.
        await Run(viewModel.ActivateCommand, activation);
        Assert.Equal("There was a problem activating DormeTia", viewModel.ActivationError);

        viewModel.Email = "someone@example.org";
        viewModel.LicenceKey = "AAAA-BBBB-CCCC";
        // The request goes to the server named by DORMETIA_LICENCE_SERVER, or localhost:5055
        // without it, and the test expects this attempt to fail as well.
        await Run(viewModel.ActivateCommand, activation);

        Assert.Equal("There was a problem activating DormeTia", viewModel.ActivationError);
        Assert.True(activation.IsVisible);
        Assert.False(File.Exists(Path.Combine(program.DataFolder, "Activation.json")));
    }

    [AvaloniaFact]
    public async Task Evaluate_ShowsAPersistentNoticeAndWatermarksSavedImages_AlsoWithAHandWrittenActivation()
    {
        var dataFolder = TempFolder();
        // An activation file written by hand rather than by the activation window, which the
        // program must still start in evaluation over.
        await File.WriteAllTextAsync(Path.Combine(dataFolder, "Activation.json"), """{"Email":"x","Key":"y"}""");
        using var program = await StartEvaluating(dataFolder);
        Assert.Contains(program.ViewModel.Notifications, notification => notification.IsPersistent);

        // An all-black image, so any non-black pixel in the saved file comes from what evaluation
        // adds when saving.
        await program.Open(200, 100, (_, _) => SKColors.Black);
        var path = Path.Combine(TempFolder(), "saved.png");
        // The save picker answers with the next queued path.
        program.Storage.SavePaths.Enqueue(path);
        await Run(program.ViewModel.SaveAsCommand);

        using var saved = SKBitmap.Decode(path);
        Assert.Contains(saved.Pixels, pixel => pixel != SKColors.Black);
    }

    [AvaloniaFact]
    public async Task Open_ShowsTheImageAndStartsTheHistory()
    {
        using var program = await StartEvaluating();

        await program.Open(80, 60, Stripes, "stripes.png");

        Assert.Contains("*.png", program.Storage.LastOpenOptions.FileTypeFilter![0].Patterns!);
        Assert.NotNull(program.ViewModel.Image);
        Assert.Equal((80, 60, "stripes.png"), (program.Shown.Width, program.Shown.Height, program.Shown.OriginalFileName));
        // A freshly opened image has exactly one history entry, the starting point, which has no
        // command type.
        var start = Assert.Single(program.ViewModel.HistoryItems);
        Assert.Null(start.CommandType);
    }

    [AvaloniaFact]
    public async Task Open_AFileThatDoesNotDecode_OpensTheErrorWindow()
    {
        using var program = await StartEvaluating();
        var path = Path.Combine(TempFolder(), "broken.png");
        await File.WriteAllTextAsync(path, "not an image");

        // Not awaited yet: the open command waits on the ErrorWindow, so it can only finish after
        // that window is closed below.
        var open = program.OpenFile(path);
        var error = await program.Dialog<ErrorWindow>();
        error.Close();
        await open;

        // After a failed decode nothing is shown: CurrentImage stays null.
        Assert.Null(program.Shown);
    }

    [AvaloniaFact]
    public async Task SaveAs_WritesThePickedType_AndAFailureOpensTheErrorWindow()
    {
        using var program = await StartEvaluating();
        await program.Open(80, 60, Stripes);
        // The .jpg extension picks the format; the codec reads back JPEG with the source's 80 by
        // 60 size.
        var path = Path.Combine(TempFolder(), "saved.jpg");
        program.Storage.SavePaths.Enqueue(path);

        await Run(program.ViewModel.SaveAsCommand);

        using (var codec = SKCodec.Create(path))
            Assert.Equal((SKEncodedImageFormat.Jpeg, 80, 60), (codec.EncodedFormat, codec.Info.Width, codec.Info.Height));

        // The parent folder does not exist, so the write fails and an ErrorWindow is expected
        // instead of a file.
        program.Storage.SavePaths.Enqueue(Path.Combine(TempFolder(), "missing", "saved.png"));
        var save = Wait(program.ViewModel.SaveAsCommand.Execute().ToTask());
        (await program.Dialog<ErrorWindow>()).Close();
        await save;
    }

    [AvaloniaFact]
    public async Task ImageInfo_ListsTheSizeAndColourSpace_AndNoExifLineForAPng()
    {
        using var program = await StartEvaluating();
        await program.Open(80, 60, Stripes);

        // The view model is taken from the window before it is closed, and the command's task is
        // awaited only after the close.
        var info = Wait(program.ViewModel.ImageInfoCommand.Execute().ToTask());
        var window = await program.Dialog<ImageInfoWindow>();
        var viewModel = (ImageInfoViewModel)window.DataContext!;
        window.Close();
        await info;

        Assert.Contains(viewModel.GeneralData, line => line.Contains("80"));
        Assert.Contains(viewModel.GeneralData, line => line.Contains("sRGB"));
        // A PNG encoded by SKBitmap carries no EXIF, so Metadata must hold only the localized
        // no-EXIF line.
        Assert.Equal([LocalizationManager.Instance["Info_NoExif"]], viewModel.Metadata);
        Assert.Equal(5, viewModel.GeneralData.Count);
        Assert.DoesNotContain(viewModel.GeneralData.Concat(viewModel.Metadata), line => line.Contains('!'));
    }
}
