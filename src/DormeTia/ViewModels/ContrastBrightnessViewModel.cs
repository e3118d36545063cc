/*
 * Contrast and brightness dialog built on the shared preview base. Each change to either value
 * queues a rebuild on the UI thread. The rebuild runs a ContrastCommand over a clone of the source
 * image and replaces the shown bitmap.
 */
using System.Threading.Tasks;
using Avalonia.Threading;
using DormeTia.Core;
using DormeTia.Core.ImageCommands;
using DormeTia.Extensions;
using ReactiveUI;

namespace DormeTia.ViewModels;

public class ContrastBrightnessViewModel(ICommandBus commandBus, DnsImage basePreviewImage) : BasePreviewViewModel(commandBus, basePreviewImage)
{
    private double _brightness;
    private double _contrast;

    public double Brightness
    {
        get => _brightness;
        set
        {
            this.RaiseAndSetIfChanged(ref _brightness, value);
            Dispatcher.UIThread.InvokeAsync(UpdatePreview);
        }
    }

    public double Contrast
    {
        get => _contrast;
        set
        {
            this.RaiseAndSetIfChanged(ref _contrast, value);
            Dispatcher.UIThread.InvokeAsync(UpdatePreview);
        }
    }

    /// <summary>
    /// There is no guard here, so the rebuild runs for every value, zero included.
    /// </summary>
    private async Task UpdatePreview()
    {
        using var copy = _basePreviewImage.CloneWithNewMat(_basePreviewImage.Mat);
        // The int casts truncate toward zero, so 12.9 is sent as 12 and -3.7 as -3.
        using var newPreview = await _commandBus.Process(new ContrastCommand(copy, (int)_contrast, (int)_brightness));
        var preview = await newPreview.Mat.ToAvaloniaBitmapAsync();
        // The replaced preview is disposed once the new one is shown, since nothing else holds it.
        var oldPreview = PreviewImage;
        PreviewImage = preview;
        oldPreview.Dispose();
    }
}
