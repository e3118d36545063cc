/*
 * Backs a border dialog. Changing the border percentage or the colour queues a preview rebuild on
 * the UI thread. The rebuild sends an AddBorderCommand over a clone of the source image through
 * the command bus and swaps in the resulting bitmap.
 */
using System.Threading.Tasks;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using DormeTia.Core;
using DormeTia.Core.ImageCommands;
using DormeTia.Extensions;
using ReactiveUI;

namespace DormeTia.ViewModels;

public class BorderViewModel : ConfirmViewModelBase
{
    private readonly DnsImage _basePreviewImage;
    private readonly ICommandBus _commandBus;
    private int? _borderPercentage;

    private Bitmap _previewImage;
    private Color _selectedColor;

    public BorderViewModel(ICommandBus commandBus, DnsImage basePreviewImage, Color color)
    {
        _commandBus = commandBus;
        _selectedColor = color;
        _basePreviewImage = basePreviewImage;
        _previewImage = basePreviewImage.Mat.ToAvaloniaBitmap();
        // Assigning the property rather than the field queues the first preview, with a 10 percent
        // border.
        BorderPercentage = 10;
    }

    public int? BorderPercentage
    {
        get => _borderPercentage;
        set
        {
            this.RaiseAndSetIfChanged(ref _borderPercentage, value);
            // The InvokeAsync result is not awaited, so each change queues its own rebuild.
            Dispatcher.UIThread.InvokeAsync(UpdatePreview);
        }
    }

    public Bitmap PreviewImage
    {
        get => _previewImage;
        set => this.RaiseAndSetIfChanged(ref _previewImage, value);
    }

    public Color SelectedColor
    {
        get => _selectedColor;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedColor, value);
            Dispatcher.UIThread.InvokeAsync(UpdatePreview);
        }
    }

    private async Task UpdatePreview()
    {
        // A null, zero or negative percentage, such as a cleared input, leaves the current preview
        // as it is.
        if (_borderPercentage is null or < 1)
        {
            return;
        }

        // The command gets a clone rather than the base image itself. Both the clone and the
        // command's result are disposed when the method ends, after the bitmap has been made from
        // the result.
        using var copy = _basePreviewImage.CloneWithNewMat(_basePreviewImage.Mat);
        using var newPreview =
            await _commandBus.Process(new AddBorderCommand(copy, _borderPercentage.Value, _selectedColor.ToSkColor()));
        var preview = await newPreview.Mat.ToAvaloniaBitmapAsync();
        // The replaced preview is disposed once the new one is shown, since nothing else holds it.
        var oldPreview = PreviewImage;
        PreviewImage = preview;
        oldPreview.Dispose();
    }
}
