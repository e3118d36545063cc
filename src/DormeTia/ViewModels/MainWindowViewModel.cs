/*
 * Drives the main window by turning menu actions into image commands built by reflection from a
 * command type and its arguments. Each command runs through the command bus on a copy of the shown
 * image, and its result is appended as a history entry that becomes the shown step. Dialog-based
 * actions first render a small preview for the dialog, and run the real command only when the
 * dialog is confirmed. WithImage skips every job while no image is open. It also swallows the
 * OperationCanceledException that RunInBackground raises after reporting a failure, so a failed
 * step adds no history. History entries own their images, which are disposed when Open replaces
 * the history or when a new step drops the entries after the shown one.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Avalonia.Platform.Storage;
using Avalonia.Styling;
using DormeTia.Core;
using DormeTia.Core.ChannelExport;
using DormeTia.Core.Curves;
using DormeTia.Core.ImageCommands;
using DormeTia.Extensions;
using DormeTia.IO;
using DormeTia.Models;
using DormeTia.Services;
using DormeTia.Views;
using ReactiveUI;
using SkiaSharp;

namespace DormeTia.ViewModels;

/// <summary>
/// The main window: the shown image, its history, and the commands of the menu. Every command
/// works on a clone of the shown image, so each history entry keeps the image of its step.
/// </summary>
public class MainWindowViewModel : ViewModelBase
{
    private readonly IChannelSplitter _channelSplitter;
    private readonly IColourGenerator _colourGenerator;
    private readonly ICommandBus _commandBus;
    private readonly ICurveGenerator _curveGenerator;
    private readonly ICurvesProvider _curvesProvider;
    private readonly IDialogService _dialogService;
    private readonly IFileManager _fileManager;
    private readonly IPaletteService _paletteService;
    private readonly IPresetService _presetService;
    /// <summary>
    /// The Avalonia bitmap of the shown step, rebuilt from the entry's Mat each time
    /// SelectedHistory is set.
    /// </summary>
    private Bitmap _image;
    private double _scaledHeight;
    private double _scaledWidth;
    private Color _selectedColor = Colors.White;
    /// <summary>
    /// Null until the first image is opened; Open resets it to null before adding the new first
    /// entry.
    /// </summary>
    private History _selectedHistory;

    public MainWindowViewModel(ICommandBus commandBus, IFileManager fileManager, IDialogService dialogService,
        ICurvesProvider curvesProvider, ICurveGenerator curveGenerator, IColourGenerator colourGenerator,
        IChannelSplitter channelSplitter, IPaletteService paletteService, IPresetService presetService,
        IThemeService themeService)
    {
        _commandBus = commandBus;
        _fileManager = fileManager;
        _dialogService = dialogService;
        _curvesProvider = curvesProvider;
        _curveGenerator = curveGenerator;
        _colourGenerator = colourGenerator;
        _channelSplitter = channelSplitter;
        _paletteService = paletteService;
        _presetService = presetService;
        // Palette and Presets hold the collections the services return, and PaletteService and
        // PresetService change those same collections when adding, clearing, creating or deleting.
        Palette = paletteService.LoadPalette();
        Presets = presetService.LoadPresets();

        // Commands typed with a parameter (rotate, flip, preset and theme) take it from the view
        // when invoked; the others read the view model's state at the moment they run.
        OpenCommand = ReactiveCommand.CreateFromTask(Open);
        SaveAsCommand = ReactiveCommand.CreateFromTask(SaveAs);
        ImageInfoCommand = ReactiveCommand.CreateFromTask(() => WithImage(image =>
            _dialogService.ShowDialogAsync(new ImageInfoViewModel(image))));
        CropCommand = ReactiveCommand.CreateFromTask(Crop);
        RotateCommand = ReactiveCommand.CreateFromTask((float angle) =>
            RunCommandAsync(LocalizationManager.Instance["Menu_Rotate"], typeof(RotateImageCommand), angle));
        FlipCommand = ReactiveCommand.CreateFromTask((FlipType flipType) =>
            RunCommandAsync(LocalizationManager.Instance["Menu_Flip"], typeof(FlipImageCommand), flipType));
        InvertCommand = ReactiveCommand.CreateFromTask(() =>
            RunCommandAsync(LocalizationManager.Instance["Menu_Invert"], typeof(InvertImageCommand)));
        DesaturateCommand = ReactiveCommand.CreateFromTask(() =>
            RunCommandAsync(LocalizationManager.Instance["Menu_Desaturate"], typeof(DesaturateImageCommand)));
        // The colour is read when the command runs, so the colour selected then is the one used
        // and recorded with the history entry.
        MonotoneCommand = ReactiveCommand.CreateFromTask(() =>
            RunCommandAsync(LocalizationManager.Instance["Menu_Monotone"], typeof(MonotoneImageCommand),
                SelectedColor.ToSkColor()));
        Ra4NegativeCommand = ReactiveCommand.CreateFromTask(() =>
            RunCommandAsync(LocalizationManager.Instance["Menu_Ra4Negative"], typeof(CreateRa4NegativeCommand)));
        ResizeCommand = ReactiveCommand.CreateFromTask(Resize);
        LevelsCommand = ReactiveCommand.CreateFromTask(Levels);
        ContrastBrightnessCommand = ReactiveCommand.CreateFromTask(ContrastBrightness);
        BorderCommand = ReactiveCommand.CreateFromTask(Border);
        CurvesCommand = ReactiveCommand.CreateFromTask(Curves);
        CurveFromChartCommand = ReactiveCommand.CreateFromTask(CurveFromChart);
        ColourFromChartCommand = ReactiveCommand.CreateFromTask(ColourFromChart);
        ExportChannelsCommand = ReactiveCommand.CreateFromTask(ExportChannels);
        CreatePresetCommand = ReactiveCommand.CreateFromTask(CreatePreset);
        ApplyPresetCommand = ReactiveCommand.CreateFromTask((Preset preset) => ApplyPreset(preset));
        DeletePresetCommand = ReactiveCommand.CreateFromTask((Preset preset) => DeletePreset(preset));
        AddToPaletteCommand = ReactiveCommand.CreateFromTask(() => _paletteService.AddToPalette(SelectedColor));
        ClearPaletteCommand = ReactiveCommand.CreateFromTask(ClearPalette);
        SetThemeCommand = ReactiveCommand.CreateFromTask((ThemeVariant theme) => themeService.SetThemeAsync(theme));
        AboutCommand = ReactiveCommand.CreateFromTask(() => _dialogService.ShowDialogAsync(new AboutWindowViewModel()));
        // A persistent notification stays even when closed; only non-persistent ones are removed.
        CloseNotificationCommand = ReactiveCommand.Create((NotificationViewModel notification) =>
        {
            if (!notification.IsPersistent) Notifications.Remove(notification);
        });
    }

    /// <summary>
    /// Set by the program to the main window's; it opens the file and folder pickers.
    /// </summary>
    public IStorageProvider StorageProvider { get; set; }

    public Bitmap Image
    {
        get => _image;
        set => this.RaiseAndSetIfChanged(ref _image, value);
    }

    /// <summary>
    /// Ordered oldest first; the shown entry can be earlier than the last one, and each entry owns
    /// its DnsImage until Open or AddHistory removes it.
    /// </summary>
    public ObservableCollection<History> HistoryItems { get; } = new();

    /// <summary>
    /// The shown step: picking an entry shows its image, and the next command goes on from it.
    /// </summary>
    public History SelectedHistory
    {
        get => _selectedHistory;
        set
        {
            // A null value leaves the shown step as it is; Open clears the field directly instead
            // when it resets the history.
            if (value is null) return;
            this.RaiseAndSetIfChanged(ref _selectedHistory, value);
            // Every selection converts the entry's Mat into a new Avalonia bitmap.
            Image = value.DnsImage.Mat.ToAvaloniaBitmap();
        }
    }

    /// <summary>
    /// Null while no image is open, which is what WithImage checks before any job.
    /// </summary>
    public DnsImage CurrentImage => SelectedHistory?.DnsImage;

    public Point StartPoint { get; set; }

    public SelectionViewModel Selection { get; } = new();

    /// <summary>
    /// Crop passes this displayed size to the crop command ahead of the selection rectangle.
    /// </summary>
    public double ScaledWidth
    {
        get => _scaledWidth;
        set => this.RaiseAndSetIfChanged(ref _scaledWidth, value);
    }

    public double ScaledHeight
    {
        get => _scaledHeight;
        set => this.RaiseAndSetIfChanged(ref _scaledHeight, value);
    }

    /// <summary>
    /// Starts white; Monotone and Add to palette use it, and the Border dialog is given it.
    /// </summary>
    public Color SelectedColor
    {
        get => _selectedColor;
        set => this.RaiseAndSetIfChanged(ref _selectedColor, value);
    }

    public ObservableCollection<PaletteColour> Palette { get; }
    public ObservableCollection<Preset> Presets { get; }
    public ObservableCollection<NotificationViewModel> Notifications { get; } = new();
    public ObservableCollection<LogEntryViewModel> Messages { get; } = new();
    /// <summary>
    /// One entry per running background job, added and removed by RunInBackground.
    /// </summary>
    public ObservableCollection<BackgroundProcessIndicator> Indicators { get; } = new();

    public ReactiveCommand<Unit, Unit> OpenCommand { get; }
    public ReactiveCommand<Unit, Unit> SaveAsCommand { get; }
    public ReactiveCommand<Unit, Unit> ImageInfoCommand { get; }
    public ReactiveCommand<Unit, Unit> CropCommand { get; }
    public ReactiveCommand<float, Unit> RotateCommand { get; }
    public ReactiveCommand<FlipType, Unit> FlipCommand { get; }
    public ReactiveCommand<Unit, Unit> InvertCommand { get; }
    public ReactiveCommand<Unit, Unit> DesaturateCommand { get; }
    public ReactiveCommand<Unit, Unit> MonotoneCommand { get; }
    public ReactiveCommand<Unit, Unit> Ra4NegativeCommand { get; }
    public ReactiveCommand<Unit, Unit> ResizeCommand { get; }
    public ReactiveCommand<Unit, Unit> LevelsCommand { get; }
    public ReactiveCommand<Unit, Unit> ContrastBrightnessCommand { get; }
    public ReactiveCommand<Unit, Unit> BorderCommand { get; }
    public ReactiveCommand<Unit, Unit> CurvesCommand { get; }
    public ReactiveCommand<Unit, Unit> CurveFromChartCommand { get; }
    public ReactiveCommand<Unit, Unit> ColourFromChartCommand { get; }
    public ReactiveCommand<Unit, Unit> ExportChannelsCommand { get; }
    public ReactiveCommand<Unit, Unit> CreatePresetCommand { get; }
    public ReactiveCommand<Preset, Unit> ApplyPresetCommand { get; }
    public ReactiveCommand<Preset, Unit> DeletePresetCommand { get; }
    public ReactiveCommand<Unit, Unit> AddToPaletteCommand { get; }
    public ReactiveCommand<Unit, Unit> ClearPaletteCommand { get; }
    public ReactiveCommand<ThemeVariant, Unit> SetThemeCommand { get; }
    public ReactiveCommand<Unit, Unit> AboutCommand { get; }
    public ReactiveCommand<NotificationViewModel, Unit> CloseNotificationCommand { get; }

    private async Task Open()
    {
        var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = LocalizationManager.Instance["Menu_Open"],
            FileTypeFilter = [new FilePickerFileType(LocalizationManager.Instance["Menu_Open"]) { Patterns = _fileManager.OpenFileTypes }]
        });
        // A cancelled picker returns no files, and nothing changes.
        if (files.Count == 0) return;

        try
        {
            // The file is loaded before the old history is touched, so a file that fails to load
            // leaves the current image and history in place.
            var image = await _fileManager.LoadFileAsDnsImage(files[0]);
            // Entries own their images, so every old one is disposed before the list is cleared.
            foreach (var history in HistoryItems) history.DnsImage.Dispose();
            HistoryItems.Clear();
            // Set on the field because the property's setter ignores null; AddHistory then sees no
            // shown step and the new entry becomes the first.
            _selectedHistory = null;
            // Any crop selection drawn on the previous image is hidden.
            Selection.IsVisible = false;
            AddHistory(new History(image, image.OriginalFileName));
            Log(string.Format(LocalizationManager.Instance["OpenedImage"], image.OriginalFileName));
        }
        catch (Exception e)
        {
            Log(string.Format(LocalizationManager.Instance["OpenFailed"], e.Message));
            await _dialogService.ShowErrorAsync(string.Format(LocalizationManager.Instance["OpenFailed"], e.Message));
        }
    }

    private Task SaveAs() => WithImage(async image =>
    {
        // The suggested name is the original name without its extension (photo.jpg suggests
        // photo), and png is the default extension.
        var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = LocalizationManager.Instance["Menu_SaveAs"],
            FileTypeChoices = _fileManager.SaveFileTypes,
            SuggestedFileName = Path.GetFileNameWithoutExtension(image.OriginalFileName),
            DefaultExtension = "png"
        });
        // Null means the picker was cancelled.
        if (file is not null) await Save(image, file);
    });

    private async Task Save(DnsImage image, IStorageFile file)
    {
        // Used by both SaveAs and ExportChannels: success gives a log line and a notification,
        // failure a log line and an error dialog.
        if (await _fileManager.SaveDnsImageAsFile(image, file))
        {
            var message = string.Format(LocalizationManager.Instance["ImageSaved"], file.Name);
            Log(message);
            Notifications.Add(new NotificationViewModel(message));
        }
        else
        {
            Log(LocalizationManager.Instance["SaveFailed"]);
            await _dialogService.ShowErrorAsync(LocalizationManager.Instance["SaveFailed"]);
        }
    }

    private async Task Crop()
    {
        // Needs a visible selection at least one unit wide and high; otherwise no command runs.
        if (!Selection.IsVisible || Selection.Width < 1 || Selection.Height < 1) return;

        await RunCommandAsync(LocalizationManager.Instance["Menu_Crop"], typeof(CropImageCommand), ScaledWidth,
            ScaledHeight, Selection.X, Selection.Y, Selection.Width, Selection.Height);
        // Reached even when the crop failed or no image was open, because WithImage swallows the
        // cancellation, so the selection is always hidden afterwards.
        Selection.IsVisible = false;
    }

    private Task Resize() => WithImage(async image =>
    {
        var viewModel = new ResizeWindowViewModel(image.Width, image.Height);
        await _dialogService.ShowDialogAsync(viewModel);
        // A cancelled dialog or a non-positive width or height runs nothing; the anchor is passed
        // on with the new size.
        if (viewModel.IsConfirmed && viewModel.PixelWidth > 0 && viewModel.PixelHeight > 0)
            await RunCommandAsync(LocalizationManager.Instance["Menu_Resize"], typeof(ResizeImageCommand),
                viewModel.PixelWidth, viewModel.PixelHeight, viewModel.Anchor);
    });

    private Task Levels() => WithImage(async image =>
    {
        // The dialog renders its live preview on this small copy, not on the full image.
        var preview = await CreatePreview(image);
        var viewModel = new LevelsViewModel(_commandBus, preview);
        await _dialogService.ShowDialogAsync(viewModel);
        // A black or white point left null falls back to 1 or 100 respectively.
        if (viewModel.IsConfirmed)
            await RunCommandAsync(LocalizationManager.Instance["Menu_Levels"], typeof(LevelsCommand),
                viewModel.BlackPoint ?? 1, viewModel.WhitePoint ?? 100);
    });

    private Task ContrastBrightness() => WithImage(async image =>
    {
        var preview = await CreatePreview(image);
        var viewModel = new ContrastBrightnessViewModel(_commandBus, preview);
        await _dialogService.ShowDialogAsync(viewModel);
        // Both values are cast to int before they become the step's parameters.
        if (viewModel.IsConfirmed)
            await RunCommandAsync(LocalizationManager.Instance["Menu_ContrastBrightness"], typeof(ContrastCommand),
                (int)viewModel.Contrast, (int)viewModel.Brightness);
    });

    private Task Border() => WithImage(async image =>
    {
        var preview = await CreatePreview(image);
        var viewModel = new BorderViewModel(_commandBus, preview, SelectedColor);
        await _dialogService.ShowDialogAsync(viewModel);
        // The pattern is false for a null percentage as well as for zero or less, so Value below
        // always has a value.
        if (viewModel.IsConfirmed && viewModel.BorderPercentage is > 0)
            await RunCommandAsync(LocalizationManager.Instance["Menu_Border"], typeof(AddBorderCommand),
                viewModel.BorderPercentage.Value, viewModel.SelectedColor.ToSkColor());
    });

    private Task Curves() => WithImage(async image =>
    {
        var preview = await CreatePreview(image);
        var viewModel = new CurvesWindowViewModel(_curvesProvider, _commandBus, preview);
        await _dialogService.ShowDialogAsync(viewModel);
        // The argument after the image is passed as null, which the preset store keeps as JSON
        // null; the curve gets a fresh Guid and the selected curve's name, or an empty name when
        // none is selected.
        if (viewModel.IsConfirmed)
            await RunCommandAsync(LocalizationManager.Instance["Menu_Curves"], typeof(CurveImageCommand), null,
                new Curve(Guid.NewGuid(), viewModel.SelectedCurve?.Name ?? "", viewModel.Input.ToArray(),
                    viewModel.Output.ToArray()));
    });

    private Task CurveFromChart() => WithImage(async image =>
    {
        Curve curve;
        // The generator gets its own CloneWithNewMat copy, disposed by the using once the curve is
        // made or the job fails, so the entry's image is not handed over.
        using (var chart = image.CloneWithNewMat(image.Mat))
            curve = await RunInBackground(LocalizationManager.Instance["Menu_CurveFromChart"],
                () => _curveGenerator.GenerateCurveFrom(chart));

        var preview = await CreatePreview(image);
        var viewModel = new CurvesWindowViewModel(_curvesProvider, _commandBus, preview, curve);
        await _dialogService.ShowDialogAsync(viewModel);
        // Confirming saves the adjusted curve as a new curve under the custom name; unlike Curves,
        // nothing is applied to the image or history.
        if (viewModel.IsConfirmed)
            await _curvesProvider.SaveCurve(new Curve(Guid.NewGuid(), viewModel.CustomCurveName,
                viewModel.Input.ToArray(), viewModel.Output.ToArray()));
    });

    private Task ColourFromChart() => WithImage(async image =>
    {
        ColourGeneratorResult result;
        using (var chart = image.CloneWithNewMat(image.Mat))
            result = await RunInBackground(LocalizationManager.Instance["Menu_ColourFromChart"],
                () => _colourGenerator.GenerateColorFrom(chart));

        // Each SKColor result is rebuilt channel by channel as an Avalonia colour for the dialog's
        // brushes.
        var viewModel = new CalibrateColourViewModel(
            new ImmutableSolidColorBrush(new Color(result.Smoothest.Alpha, result.Smoothest.Red, result.Smoothest.Green, result.Smoothest.Blue)),
            new ImmutableSolidColorBrush(new Color(result.Darkest.Alpha, result.Darkest.Red, result.Darkest.Green, result.Darkest.Blue)));
        await _dialogService.ShowDialogAsync(viewModel);
        if (!viewModel.IsConfirmed) return;

        // Both colours are taken back from the dialog's brushes, and each add saves the whole
        // palette.
        await _paletteService.AddToPalette(viewModel.Smoothest.Color);
        await _paletteService.AddToPalette(viewModel.Darkest.Color);
    });

    /// <summary>
    /// One file a channel, named after the image and the channel's letter, in the picked folder.
    /// </summary>
    private Task ExportChannels() => WithImage(async image =>
    {
        var viewModel = new ExportChannelsViewModel(image, _channelSplitter);
        await _dialogService.ShowDialogAsync(viewModel);
        if (!viewModel.IsConfirmed) return;

        var folders = await StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = LocalizationManager.Instance["ExportChannelsFolder"]
        });
        if (folders.Count == 0) return;

        var baseName = Path.GetFileNameWithoutExtension(image.OriginalFileName);
        // Each letter of the mode's name labels one channel in order; a mode named RGB on
        // photo.jpg, for example, gives photo_R.png, photo_G.png and photo_B.png.
        var channelLetters = viewModel.SelectedMode.ToString();
        for (var i = 0; i < viewModel.CurrentChannels.Count; i++)
        {
            var file = await folders[0].CreateFileAsync($"{baseName}_{channelLetters[i]}.png");
            // A null file skips that channel; every written channel goes through Save, so each
            // gets its own log line and notification or error.
            if (file is not null) await Save(viewModel.CurrentChannels[i], file);
        }
    });

    /// <summary>
    /// A copy small enough for the dialogs' live previews, which re-render it on every change.
    /// </summary>
    private async Task<DnsImage> CreatePreview(DnsImage image)
    {
        // Fits the longer side into 300 pixels and never enlarges: 600×400 gives scale 0.5 and a
        // 300×200 preview, 200×100 stays at scale 1, and 3000×5 gives scale 0.1 with its height of
        // 0.5 raised to 1.
        var scale = Math.Min(1, 300.0 / Math.Max(image.Width, image.Height));
        // The resize runs on a CloneWithNewMat copy, so the shown image keeps its size.
        return await _commandBus.Process(new ResizeImageCommand(image.CloneWithNewMat(image.Mat),
            Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale))));
    }

    private async Task CreatePreset()
    {
        // The dialog is given the current history entries to choose the preset's steps from.
        var viewModel = new CreatePresetViewModel(HistoryItems);
        await _dialogService.ShowDialogAsync(viewModel);
        // A preset is made only when confirmed, allowed by the dialog, and given a name that is
        // not blank.
        if (viewModel.IsConfirmed && viewModel.CanCreatePreset && !string.IsNullOrWhiteSpace(viewModel.PresetName))
            await _presetService.CreatePreset(new Preset(viewModel.PresetName, viewModel.PresetCommandList));
    }

    /// <summary>
    /// Replays the preset's steps on the shown image, each step a history entry.
    /// </summary>
    private async Task ApplyPreset(Preset preset)
    {
        // Steps run in order, each on the previous step's result because each becomes the shown
        // entry; a step whose command fails adds no entry, and the loop goes on with the next.
        foreach (var step in preset.Commands)
            await RunCommandAsync(step.Name, step.PresetCommand.CommandType, step.PresetCommand.CommandParams);
    }

    private async Task DeletePreset(Preset preset)
    {
        // The preset is deleted only after the user confirms a message that names it.
        if (await _dialogService.ShowConfirmAsync(LocalizationManager.Instance["DeletePresetTitle"],
                string.Format(LocalizationManager.Instance["DeletePresetMessage"], preset.Name)))
            await _presetService.DeletePreset(preset);
    }

    private async Task ClearPalette()
    {
        if (await _dialogService.ShowConfirmAsync(LocalizationManager.Instance["ClearPaletteTitle"],
                LocalizationManager.Instance["ClearPaletteMessage"]))
            await _paletteService.ClearPalette();
    }

    /// <summary>
    /// Builds the command from its type, a clone of the shown image and its parameters, runs it
    /// through the command bus and adds the result to the history.
    /// </summary>
    private Task RunCommandAsync(string name, Type commandType, params object[] parameters) => WithImage(async image =>
    {
        // The command gets its own CloneWithNewMat copy, so the earlier entry keeps its image.
        var clone = image.CloneWithNewMat(image.Mat);
        // Activator picks the constructor matching the clone followed by the parameters, so the
        // parameters must match that constructor in count, order and type, including when preset
        // steps are replayed.
        var command = (ImageCommand)Activator.CreateInstance(commandType, [clone, .. parameters])!;
        var result = await RunInBackground(name, () => _commandBus.Process(command));
        // The entry records the command type and parameters, the same pair a PresetCommand holds.
        AddHistory(new History(result, name, commandType, parameters));
        Log(string.Format(LocalizationManager.Instance["CommandApplied"], name));
    });

    /// <summary>
    /// Shows an indicator while the work runs; a failure is logged, shown in the error window and
    /// stops the job.
    /// </summary>
    private async Task<T> RunInBackground<T>(string name, Func<Task<T>> work)
    {
        var indicator = new BackgroundProcessIndicator(string.Format(LocalizationManager.Instance["Processing"], name));
        Indicators.Add(indicator);
        try
        {
            return await work();
        }
        catch (Exception e)
        {
            Log(string.Format(LocalizationManager.Instance["CommandFailed"], name, e.Message));
            await _dialogService.ShowErrorAsync(e.Message);
            // Rethrown as OperationCanceledException so WithImage ends the job quietly after the
            // error is already shown; the original exception is kept as the inner one.
            throw new OperationCanceledException(e.Message, e);
        }
        finally
        {
            // Removed on success and failure alike.
            Indicators.Remove(indicator);
        }
    }

    private async Task WithImage(Func<DnsImage, Task> job)
    {
        if (CurrentImage is null) return;

        // Only OperationCanceledException is caught, the signal RunInBackground sends after
        // reporting a failure; any other exception reaches the caller.
        try
        {
            await job(CurrentImage);
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Drops the entries after the shown one, then adds the new entry and shows it.
    /// </summary>
    private void AddHistory(History history)
    {
        // With entries 0 to 4 and entry 2 shown, shownIndex is 2, so entries 4 and then 3 are
        // removed and the new entry becomes index 3; with no shown step, everything is dropped.
        var shownIndex = SelectedHistory is null ? -1 : HistoryItems.IndexOf(SelectedHistory);
        while (HistoryItems.Count > shownIndex + 1)
        {
            // Entries own their images, so each dropped one is disposed before removal.
            HistoryItems[^1].DnsImage.Dispose();
            HistoryItems.RemoveAt(HistoryItems.Count - 1);
        }

        HistoryItems.Add(history);
        // Setting the property shows the new image and makes it the base for the next command.
        SelectedHistory = history;
    }

    /// <summary>
    /// The newest message goes to the top.
    /// </summary>
    private void Log(string message) => Messages.Insert(0, new LogEntryViewModel(message));
}
