using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using DormeTia.Core;
using DormeTia.Core.ChannelExport;
using DormeTia.Extensions;
using DormeTia.Services;
using ReactiveUI;

namespace DormeTia.ViewModels;

/// <summary>
/// Splits the image into RGB or CMYK channels and keeps one preview bitmap per channel.
/// </summary>
public class ExportChannelsViewModel : ConfirmViewModelBase
{
    private readonly IChannelSplitter _channelSplitter;
    private readonly DnsImage _dnsImage;
    private ObservableCollection<Bitmap> _previewImages;
    private string _previewText;
    private ExportMode _selectedMode;
    private int _updateCount;

    public ExportChannelsViewModel(DnsImage dnsImage, IChannelSplitter channelSplitter)
    {
        _dnsImage = dnsImage;
        _channelSplitter = channelSplitter;
        _previewImages = new ObservableCollection<Bitmap>();
        CurrentChannels = new List<DnsImage>();
        _selectedMode = ExportMode.RGB;
        // Builds the initial RGB channels; the method is async void, so the constructor returns
        // before they exist.
        UpdateChannels();
    }

    public ExportMode SelectedMode
    {
        get => _selectedMode;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedMode, value);
            UpdateChannels();
        }
    }

    /// <summary>
    /// A new dictionary on every read, so labels follow the current localization.
    /// </summary>
    public Dictionary<ExportMode, string> ExportModeOptions => new()
    {
        { ExportMode.RGB, LocalizationManager.Instance["ExportMode_RGB"] },
        { ExportMode.CMYK, LocalizationManager.Instance["ExportMode_CMYK"] }
    };

    /// <summary>
    /// Owned here: replaced channels are disposed, so callers must not hold on to them past the
    /// next mode change.
    /// </summary>
    public List<DnsImage> CurrentChannels { get; }

    public ObservableCollection<Bitmap> PreviewImages
    {
        get => _previewImages;
        set => this.RaiseAndSetIfChanged(ref _previewImages, value);
    }

    public string PreviewText
    {
        get => _previewText;
        set => this.RaiseAndSetIfChanged(ref _previewText, value);
    }

    private async void UpdateChannels()
    {
        // Each call takes a higher sequence number; any step that finds a newer number discards
        // its own results, so only the latest split reaches the UI.
        int currentUpdate = Interlocked.Increment(ref _updateCount);
        try
        {
            // capture the mode on the calling thread to avoid invoking properties from the preview
            // background thread which PropertyChanged subscribers usually don't expect.
            var mode = _selectedMode;

            // Do the heavy lifting off the UI thread
            var channels = await Task.Run(() => _channelSplitter.SplitChannels(_dnsImage, mode).ToList());

            // If another update was scheduled in the meantime, dispose channels and bail out
            if (currentUpdate != _updateCount)
            {
                // Stale results are disposed here because nothing else references them.
                foreach (var ch in channels) ch.Dispose();
                return;
            }

            // Build preview bitmaps on background via ToAvaloniaBitmapAsync
            var previews = new List<Bitmap>();
            foreach (var ch in channels)
            {
                previews.Add(await ch.Mat.ToAvaloniaBitmapAsync());
            }

            // If another update was scheduled in the meantime, dispose channels and bail out
            if (currentUpdate != _updateCount)
            {
                foreach (var ch in channels) ch.Dispose();
                foreach (var b in previews) b?.Dispose();
                return;
            }

            // Assign on UI thread atomically (Post to avoid blocking the background thread)
            Dispatcher.UIThread.Post(() =>
            {
                // Checked again on the UI thread, since a newer update may start between Post and
                // the queued callback.
                if (currentUpdate != _updateCount)
                {
                    foreach (var ch in channels) ch.Dispose();
                    foreach (var b in previews) b?.Dispose();
                    return;
                }

                // dispose old channels safely
                foreach (var ch in CurrentChannels) ch.Dispose();
                // The old channels are disposed first and then the list is refilled in place,
                // because the property has no setter.
                CurrentChannels.Clear();
                CurrentChannels.AddRange(channels);

                // dispose old bitmaps
                foreach (var bmp in PreviewImages) bmp?.Dispose();

                // A new collection is assigned so bindings get one change notification instead of
                // one per item.
                PreviewImages = new ObservableCollection<Bitmap>(previews);
                PreviewText = string.Format(LocalizationManager.Instance["ExportChannels_PreviewText_Count"],
                    PreviewImages.Count);
            });
        }
        catch (Exception e)
        {
            // A failed split is reported in the preview text instead of crashing the UI.
            PreviewText = string.Format(LocalizationManager.Instance["CommandFailed"],
                LocalizationManager.Instance["Exportchannelstitle"], e.Message);
        }
    }
}
