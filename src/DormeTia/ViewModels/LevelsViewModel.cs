/*
 * Previews a levels adjustment on a copy of the base image supplied by BasePreviewViewModel. Each
 * change to BlackPoint or WhitePoint queues UpdatePreview on the UI dispatcher. UpdatePreview runs
 * a LevelsCommand through the command bus and swaps the resulting bitmap into PreviewImage.
 */
using System.Threading.Tasks;
using DormeTia.Core;
using DormeTia.Core.ImageCommands;
using DormeTia.Extensions;
using Avalonia.Threading;
using ReactiveUI;

namespace DormeTia.ViewModels;

public class LevelsViewModel : BasePreviewViewModel
{
    private int? _blackPoint;
    private int? _whitePoint;

    public LevelsViewModel(ICommandBus commandBus, DnsImage basePreviewImage) : base(commandBus, basePreviewImage)
    {
        // The defaults are 1 and 100, and each assignment queues its own preview update.
        BlackPoint = 1;
        WhitePoint = 100;
    }

    public int? BlackPoint
    {
        get => _blackPoint;
        set
        {
            this.RaiseAndSetIfChanged(ref _blackPoint, value);
            // The setter returns without waiting, because the task returned by InvokeAsync is not
            // awaited.
            Dispatcher.UIThread.InvokeAsync(UpdatePreview);
        }
    }

    public int? WhitePoint
    {
        get => _whitePoint;
        set
        {
            this.RaiseAndSetIfChanged(ref _whitePoint, value);
            Dispatcher.UIThread.InvokeAsync(UpdatePreview);
        }
    }

    private async Task UpdatePreview()
    {
        // A point that is null or below 1, such as a cleared input giving null or 0, leaves the
        // last preview in place.
        if (_blackPoint is null or < 1 || _whitePoint is null or < 1)
            return;

        using var copy = _basePreviewImage.CloneWithNewMat(_basePreviewImage.Mat);
        // The guard above ensures both .Value reads find a value.
        using var newPreview = await _commandBus.Process(new LevelsCommand(copy, _blackPoint.Value, _whitePoint.Value));
        var preview = await newPreview.Mat.ToAvaloniaBitmapAsync();
        // The replaced preview is disposed once the new one is shown, since nothing else holds it.
        var oldPreview = PreviewImage;
        PreviewImage = preview;
        oldPreview.Dispose();
    }
}
