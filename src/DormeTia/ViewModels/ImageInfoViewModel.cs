/*
 * Builds display strings describing one image, all within the constructor. It writes five general
 * lines (height, width, colour space, colour type and bit depth) through localized templates, then
 * one "key: value" line for each metadata entry. A null image gives 0 or "N/A" in place of its
 * values. Setting CurrentImage afterwards does not rebuild either list.
 */
using System.Collections.Generic;
using DormeTia.Core;
using DormeTia.Services;
using ReactiveUI;

namespace DormeTia.ViewModels;

public class ImageInfoViewModel : ConfirmViewModelBase
{
    private DnsImage _currentImage;
    private List<string> _generalData;
    private List<string> _metadata;

    public ImageInfoViewModel(DnsImage currentImage)
    {
        _currentImage = currentImage;
        // Bit depth is bytes per pixel times 8, so 4 bytes gives 32. The colour space shows "sRGB"
        // when IsSrgb is true, "Custom" for any other non-null space, and "N/A" when there is
        // none.
        GeneralData =
        [
            string.Format(LocalizationManager.Instance["Info_Height"], _currentImage?.Height ?? 0),
            string.Format(LocalizationManager.Instance["Info_Width"], _currentImage?.Width ?? 0),
            string.Format(LocalizationManager.Instance["Info_ColorSpace"],
                _currentImage?.Mat.ColorSpace is { } colorSpace ? colorSpace.IsSrgb ? "sRGB" : "Custom" : "N/A"),
            string.Format(LocalizationManager.Instance["Info_Format"], _currentImage?.Mat.ColorType.ToString() ?? "N/A"),
            string.Format(LocalizationManager.Instance["Info_BitDepth"], (_currentImage?.Mat.BytesPerPixel ?? 0) * 8)
        ];
        Metadata = new List<string>();
        // The pattern matches only a non-null collection with at least one entry; otherwise the
        // list holds the single localized no-EXIF line.
        if (_currentImage?.Metadata is { Count: > 0 })
        {
            foreach (var metadata in _currentImage.Metadata)
                Metadata.Add($"{metadata.Key}: {metadata.Value}");
        }
        else
        {
            Metadata.Add(LocalizationManager.Instance["Info_NoExif"]);
        }
    }

    public DnsImage CurrentImage
    {
        get => _currentImage;
        set => this.RaiseAndSetIfChanged(ref _currentImage, value);
    }

    public List<string> Metadata
    {
        get => _metadata;
        set => this.RaiseAndSetIfChanged(ref _metadata, value);
    }

    public List<string> GeneralData
    {
        get => _generalData;
        set => this.RaiseAndSetIfChanged(ref _generalData, value);
    }
}
