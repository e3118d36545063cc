/*
 * Base for dialogs that show a live preview: it keeps the command bus and the source image, and
 * starts the preview as a bitmap converted from that image's Mat.
 */
using Avalonia.Media.Imaging;
using DormeTia.Core;
using DormeTia.Extensions;
using ReactiveUI;

namespace DormeTia.ViewModels;

public abstract class BasePreviewViewModel : ConfirmViewModelBase
{
    protected readonly ICommandBus _commandBus;
    protected DnsImage _basePreviewImage;
    protected Bitmap _previewImage;
    public BasePreviewViewModel(ICommandBus commandBus, DnsImage basePreviewImage)
    {
        _commandBus = commandBus;
        _basePreviewImage = basePreviewImage;
        _previewImage = basePreviewImage.Mat.ToAvaloniaBitmap();
    }
    
    public Bitmap PreviewImage
    {
        get => _previewImage;
        // A change notice is raised only when a different bitmap is assigned.
        set => this.RaiseAndSetIfChanged(ref _previewImage, value);
    }
}
