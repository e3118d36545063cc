/*
 * Drives the whole program headless through TestProgram. Each test starts it in evaluation mode,
 * opens the 200×100 quadrant image, and runs a view-model command directly or through its dialog
 * with RunDialog. It then reads pixels of the shown image and checks the newest history entry.
 * Drag sends real mouse events, given in image pixels and scaled onto the drawing canvas, so
 * selection goes through the input path. Each program is disposed at the end of its test.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.VisualTree;
using DormeTia.Core.Crop;
using DormeTia.Core.ImageCommands;
using DormeTia.Models;
using DormeTia.Services;
using DormeTia.ViewModels;
using DormeTia.Views;
using SkiaSharp;
using static DormeTia.Tests.TestProgram;

namespace DormeTia.Tests;

/// <summary>
/// The editing commands, the history and the messages over a 200×100 image of four coloured quadrants.
/// </summary>
public class EditingTests
{
    private static readonly SKColor Red = new(200, 40, 40), Green = new(40, 200, 40), Blue = new(40, 40, 200),
        Black = new(0, 0, 0);

    /// <summary>
    /// The split is at x 100 and y 50: red top left, green top right, blue bottom left, black
    /// bottom right.
    /// </summary>
    private static SKColor Quadrants(int x, int y) => x < 100 ? y < 50 ? Red : Blue : y < 50 ? Green : Black;

    private static async Task<TestProgram> StartWithQuadrants()
    {
        var program = await StartEvaluating();
        await program.Open(200, 100, Quadrants);
        return program;
    }

    private static SKColor At(TestProgram program, int x, int y) => program.Shown.Mat.GetPixel(x, y);

    /// <summary>
    /// A tolerance of 3 per channel allows for rounding in the processors; alpha is ignored.
    /// </summary>
    private static void Near(SKColor expected, SKColor actual) => Assert.True(
        Math.Abs(expected.Red - actual.Red) <= 3 && Math.Abs(expected.Green - actual.Green) <= 3 &&
        Math.Abs(expected.Blue - actual.Blue) <= 3, $"{actual} is not {expected}");

    /// <summary>
    /// The newest history entry must also be the selected one. It must be named by the localized
    /// menu text and record the command type.
    /// </summary>
    private static History Entry(TestProgram program, string menuKey, Type commandType)
    {
        var entry = program.ViewModel.HistoryItems[^1];
        Assert.Same(entry, program.ViewModel.SelectedHistory);
        Assert.Equal((LocalizationManager.Instance[menuKey], commandType), (entry.CommandName, entry.CommandType));
        Assert.DoesNotContain("!", entry.CommandName);
        return entry;
    }

    private static void Drag(TestProgram program, Point from, Point to)
    {
        var canvas = program.Window.FindControl<Control>("DrawingCanvas")!;
        // Points are given in pixels of the 200 px wide image. They are scaled by the canvas width
        // over 200, then moved into window coordinates.
        Point InWindow(Point point) => canvas.TranslatePoint(point * (canvas.Bounds.Width / 200), program.Window)!.Value;
        program.Window.MouseDown(InWindow(from), MouseButton.Left);
        program.Window.MouseMove(InWindow(to), RawInputModifiers.LeftMouseButton);
        program.Window.MouseUp(InWindow(to), MouseButton.Left);
    }

    [AvaloniaFact]
    public async Task Crop_CutsThePartUnderTheDraggedRectangle_UnlessItIsHidden()
    {
        using var program = await StartWithQuadrants();
        var vm = program.ViewModel;
        // A 400×800 normal window forces the image to be drawn smaller than 200 px, so the scaling
        // is exercised.
        program.Window.WindowState = WindowState.Normal;
        (program.Window.Width, program.Window.Height) = (400, 800);
        var image = program.Window.FindControl<Control>("ImageControl")!;
        Point? seen = null;
        // The comparison uses the old value of seen before storing the new one. The wait ends once
        // the image has a width and the same position on two checks in a row, that is, once layout
        // has settled.
        await Until(() => image.Bounds.Width > 0 && seen == (seen = image.TranslatePoint(default, program.Window)));
        var scale = image.Bounds.Width / 200;

        Drag(program, new Point(110, 10), new Point(190, 40));
        Assert.InRange(scale, 0.2, 0.8);
        Assert.True(vm.Selection.IsVisible);
        // Selection is kept in displayed units: the dragged 80×30 rectangle at (110,10), times the
        // scale.
        Assert.Equal(new Rect(110, 10, 80, 30) * scale, new Rect(vm.Selection.X, vm.Selection.Y, vm.Selection.Width, vm.Selection.Height));
        Assert.Equal((200 * scale, 100 * scale), (vm.ScaledWidth, vm.ScaledHeight));

        program.Window.GetVisualDescendants().OfType<Button>()
            .Single(b => Equals(b.Content, LocalizationManager.Instance["HideSelection"]))
            .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.False(vm.Selection.IsVisible);
        await Run(vm.CropCommand);
        // Cropping with a hidden selection leaves the image at 200×100 and adds no entry; the
        // single entry is the opened image.
        Assert.Equal((200, 100, 1), (program.Shown.Width, program.Shown.Height, vm.HistoryItems.Count));

        Drag(program, new Point(110, 10), new Point(190, 40));
        await Run(vm.CropCommand);
        // A range of 79 to 81 allows for rounding through the scale. The rectangle x 110 to 190, y
        // 10 to 40 lies wholly in the green quadrant.
        Assert.InRange(program.Shown.Width, 79, 81);
        Assert.InRange(program.Shown.Height, 29, 31);
        Assert.All(program.Shown.Mat.Pixels, pixel => Near(Green, pixel));
        Entry(program, "Menu_Crop", typeof(CropImageCommand));
        Assert.False(vm.Selection.IsVisible);
    }

    [AvaloniaFact]
    public async Task Rotate90_SwapsTheSidesAndTurnsClockwise()
    {
        using var program = await StartWithQuadrants();
        await Run(program.ViewModel.RotateCommand, 90f);

        Assert.Equal((100, 200), (program.Shown.Width, program.Shown.Height));
        // Turning clockwise sends (x, y) to (99 − y, x). Red (x < 100, y < 50) lands at x 50 to
        // 99, y 0 to 99, and black at x 0 to 49, y 100 to 199.
        Near(Red, At(program, 75, 25));
        Near(Black, At(program, 25, 175));
        Assert.Equal([90f], Entry(program, "Menu_Rotate", typeof(RotateImageCommand)).CommandParams);
    }

    [AvaloniaFact]
    public async Task FlipHorizontal_MirrorsLeftAndRight()
    {
        using var program = await StartWithQuadrants();
        await Run(program.ViewModel.FlipCommand, FlipType.Horizontal);

        Near(Green, At(program, 0, 0));
        Near(Red, At(program, 199, 0));
        Assert.Equal([FlipType.Horizontal], Entry(program, "Menu_Flip", typeof(FlipImageCommand)).CommandParams);
    }

    [AvaloniaFact]
    public async Task Invert_TurnsEachChannelOver()
    {
        using var program = await StartWithQuadrants();
        await Run(program.ViewModel.InvertCommand);

        // Each channel becomes 255 minus itself: (200, 40, 40) gives (55, 215, 215), and black
        // gives white.
        Near(new SKColor(55, 215, 215), At(program, 0, 0));
        Near(SKColors.White, At(program, 199, 99));
        Entry(program, "Menu_Invert", typeof(InvertImageCommand));
    }

    [AvaloniaFact]
    public async Task Desaturate_MakesGreyOfTheLuminance()
    {
        using var program = await StartWithQuadrants();
        await Run(program.ViewModel.DesaturateCommand);

        // 74 is what the Rec. 709 luma weights give for (200, 40, 40): 42.5 + 28.6 + 2.9.
        Near(new SKColor(74, 74, 74), At(program, 0, 0));
        Entry(program, "Menu_Desaturate", typeof(DesaturateImageCommand));
    }

    [AvaloniaFact]
    public async Task Monotone_TurnsBlackIntoTheSelectedColour()
    {
        using var program = await StartWithQuadrants();
        program.ViewModel.SelectedColor = Color.FromRgb(220, 120, 30);
        await Run(program.ViewModel.MonotoneCommand);

        Near(new SKColor(220, 120, 30), At(program, 199, 99));
        Assert.Equal([new SKColor(220, 120, 30)], Entry(program, "Menu_Monotone", typeof(MonotoneImageCommand)).CommandParams);
    }

    [AvaloniaFact]
    public async Task Ra4Negative_ChangesThePixels()
    {
        using var program = await StartWithQuadrants();
        await Run(program.ViewModel.Ra4NegativeCommand);

        Assert.NotEqual(Red, At(program, 0, 0));
        Assert.NotEqual(Black, At(program, 199, 99));
        Entry(program, "Menu_Ra4Negative", typeof(CreateRa4NegativeCommand));
    }

    [AvaloniaFact]
    public async Task Resize_KeepsTheAspectRatio_OrCropsAtTheAnchor()
    {
        using var program = await StartWithQuadrants();
        await program.RunDialog<ResizeWindowViewModel>(program.ViewModel.ResizeCommand, vm =>
        {
            vm.Width = 100;
            // The 200×100 image has a ratio of 2, so the dialog sets Height to 50 as soon as Width
            // is 100.
            Assert.Equal(50, vm.Height);
            return Task.CompletedTask;
        });

        Assert.Equal((100, 50), (program.Shown.Width, program.Shown.Height));
        Near(Red, At(program, 10, 10));
        Near(Green, At(program, 90, 10));
        Assert.Equal([100, 50, CropPin.Middle], Entry(program, "Menu_Resize", typeof(ResizeImageCommand)).CommandParams);

        await program.RunDialog<ResizeWindowViewModel>(program.ViewModel.ResizeCommand, async vm =>
        {
            // The dialog now opens on the 100×50 image. With the ratio off, Width 50 keeps Height
            // 50, and the Left anchor keeps the red-over-blue left half.
            vm.KeepAspectRatio = false;
            vm.Width = 50;
            await Run(vm.AnchorCommand, "Left");
        });

        Assert.Equal((50, 50), (program.Shown.Width, program.Shown.Height));
        Near(Red, At(program, 40, 10));
        Near(Blue, At(program, 40, 40));
        Assert.Equal(CropPin.Left, Entry(program, "Menu_Resize", typeof(ResizeImageCommand)).CommandParams[2]);
    }

    [AvaloniaFact]
    public async Task Resize_CancelledOrToNothing_ChangesNothing()
    {
        using var program = await StartWithQuadrants();
        var shown = program.Shown;
        await program.RunDialog<ResizeWindowViewModel>(program.ViewModel.ResizeCommand, vm =>
        {
            vm.Width = 50;
            return Task.CompletedTask;
        }, confirm: false);
        await program.RunDialog<ResizeWindowViewModel>(program.ViewModel.ResizeCommand, vm =>
        {
            // With the ratio kept, Width 0 makes Height 0. Confirming a zero size changes nothing
            // and adds no history entry.
            vm.Width = 0;
            Assert.Equal(0, vm.PixelHeight);
            return Task.CompletedTask;
        });

        Assert.Same(shown, program.Shown);
        Assert.Equal((200, 100), (shown.Width, shown.Height));
        Assert.Single(program.ViewModel.HistoryItems);
    }

    [AvaloniaFact]
    public async Task Levels_StretchesBetweenTheBlackAndWhitePoints()
    {
        using var program = await StartWithQuadrants();
        await program.RunDialog<LevelsViewModel>(program.ViewModel.LevelsCommand, vm =>
        {
            (vm.BlackPoint, vm.WhitePoint) = (20, 80);
            return Task.CompletedTask;
        });

        // The result fits reading the points as 20% and 80% of 255, that is 51 and 204. Red 200
        // maps to (200 − 51) × 255 / 153 ≈ 248, and 40 lies below 51, so it becomes 0.
        Near(new SKColor(248, 0, 0), At(program, 0, 0));
        Assert.Equal([20, 80], Entry(program, "Menu_Levels", typeof(LevelsCommand)).CommandParams);
    }

    [AvaloniaFact]
    public async Task ContrastBrightness_AddsTheBrightness()
    {
        using var program = await StartWithQuadrants();
        await program.RunDialog<ContrastBrightnessViewModel>(program.ViewModel.ContrastBrightnessCommand, vm =>
        {
            vm.Brightness = 50;
            return Task.CompletedTask;
        });

        // Brightness 50 adds 50 to each channel: 200 becomes 250 and 40 becomes 90. The command
        // records contrast 0 and brightness 50.
        Near(new SKColor(250, 90, 90), At(program, 0, 0));
        Assert.Equal([0, 50], Entry(program, "Menu_ContrastBrightness", typeof(ContrastCommand)).CommandParams);
    }

    [AvaloniaFact]
    public async Task Border_GrowsTheImageByAFrameOfTheColour()
    {
        using var program = await StartWithQuadrants();
        await program.RunDialog<BorderViewModel>(program.ViewModel.BorderCommand, vm =>
        {
            vm.BorderPercentage = 10;
            vm.SelectedColor = Color.FromRgb(10, 20, 30);
            return Task.CompletedTask;
        });

        // 10% gives 20 px on every side, 10% of the 200 px width, also on top and bottom. So
        // (20,20) is the first pixel of the image inside the frame.
        Assert.Equal((240, 140), (program.Shown.Width, program.Shown.Height));
        Near(new SKColor(10, 20, 30), At(program, 0, 0));
        Near(Red, At(program, 20, 20));
        Entry(program, "Menu_Border", typeof(AddBorderCommand));

        // An emptied percentage field adds no border.
        await program.RunDialog<BorderViewModel>(program.ViewModel.BorderCommand, async _ =>
            (await program.Dialog<BorderWindow>()).GetVisualDescendants().OfType<TextBox>().Single().Text = "");
        Assert.Equal((240, 140, 2), (program.Shown.Width, program.Shown.Height, program.ViewModel.HistoryItems.Count));
    }

    [AvaloniaFact]
    public async Task Curves_AppliesTheEditedNewCurve()
    {
        using var program = await StartWithQuadrants();
        await program.RunDialog<CurvesWindowViewModel>(program.ViewModel.CurvesCommand, vm =>
        {
            Assert.Same(vm.UserCurves[0], vm.SelectedCurve);
            Assert.Equal([0, 255, 0, 255], vm.Input.Concat(vm.Output));
            (vm.Output[0], vm.Output[1]) = (255, 0);
            return Task.CompletedTask;
        });

        Near(new SKColor(55, 215, 215), At(program, 0, 0));
        Entry(program, "Menu_Curves", typeof(CurveImageCommand));
    }

    [AvaloniaFact]
    public async Task History_PickingAnEntryShowsItsImage_AndTheNextCommandGoesOnFromIt()
    {
        using var program = await StartWithQuadrants();
        var vm = program.ViewModel;
        await Run(vm.InvertCommand);
        await Run(vm.RotateCommand, 90f);
        var image = vm.Image;

        // Entry 1 holds the inverted image from before the rotation, so the shown image is 200×100
        // again.
        vm.SelectedHistory = vm.HistoryItems[1];
        Assert.NotSame(image, vm.Image);
        Assert.Equal(new PixelSize(200, 100), vm.Image.PixelSize);
        Assert.Same(vm.HistoryItems[1].DnsImage, vm.CurrentImage);

        await Run(vm.DesaturateCommand);
        // The next command goes on from the selected entry, so the rotation is dropped.
        // "picture.png" is the name of the opened image.
        Assert.Equal(["picture.png", LocalizationManager.Instance["Menu_Invert"], LocalizationManager.Instance["Menu_Desaturate"]],
            vm.HistoryItems.Select(h => h.CommandName));
        Assert.Equal((200, 100), (program.Shown.Width, program.Shown.Height));
        // The inverted red (55, 215, 215) desaturates to about 181.
        Near(new SKColor(181, 181, 181), At(program, 0, 0));
    }

    [AvaloniaFact]
    public async Task Messages_LogEachCommand_IndicatorsShowWhileItRuns_AndNotificationsClose()
    {
        using var program = await StartWithQuadrants();
        var vm = program.ViewModel;
        var indicators = new List<object>();
        // Every indicator added is recorded, since it is removed again by the time Run returns.
        vm.Indicators.CollectionChanged += (_, e) => indicators.AddRange(e.NewItems?.Cast<object>() ?? []);
        var messages = vm.Messages.Count;

        await Run(vm.InvertCommand);
        Assert.Equal(messages + 1, vm.Messages.Count);
        // New messages go to the front, so Messages[0] is the one for Invert.
        Assert.Contains(LocalizationManager.Instance["Menu_Invert"], vm.Messages[0].Message);
        Assert.DoesNotContain("!", vm.Messages[0].Message);
        Assert.Contains(LocalizationManager.Instance["Menu_Invert"],
            Assert.IsType<BackgroundProcessIndicator>(Assert.Single(indicators)).IndicatorText);
        Assert.Empty(vm.Indicators);

        // The save dialog takes its answer from this queue in the test storage.
        program.Storage.SavePaths.Enqueue(Path.Combine(TempFolder(), "saved.png"));
        await Run(vm.SaveAsCommand);
        var saved = Assert.Single(vm.Notifications, n => !n.IsPersistent);
        var evaluation = Assert.Single(vm.Notifications, n => n.IsPersistent);
        await Run(vm.CloseNotificationCommand, saved);
        await Run(vm.CloseNotificationCommand, evaluation);
        // The persistent notification from evaluation mode stays after being closed; only the save
        // notification goes.
        Assert.Equal([evaluation], vm.Notifications);
    }
}
