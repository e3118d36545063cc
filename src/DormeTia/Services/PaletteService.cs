using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media;
using DormeTia.Core.IO;
using DormeTia.Models;

namespace DormeTia.Services;

/// <summary>
/// Keeps one palette collection, read from the repository on first use; every change saves the
/// whole palette as a list of ARGB values.
/// </summary>
public class PaletteService(IDataRepository dataRepository) : IPaletteService
{
    private ObservableCollection<PaletteColour>? _palette;

    public ObservableCollection<PaletteColour> LoadPalette()
    {
        if (_palette is null)
        {
            var stored = dataRepository.LoadData<List<uint>>(DataStorageKeys.Palette) ?? [];
            _palette = new ObservableCollection<PaletteColour>(
                stored.Select(argb => new PaletteColour(Color.FromUInt32(argb))));
        }

        return _palette;
    }

    public Task AddToPalette(PaletteColour colour)
    {
        LoadPalette().Add(colour);
        return SavePalette();
    }

    public Task AddToPalette(Color color) => AddToPalette(new PaletteColour(color));

    public Task ClearPalette()
    {
        LoadPalette().Clear();
        return SavePalette();
    }

    private Task SavePalette()
    {
        // The snapshot is taken before saving starts, so later changes don't affect this save.
        var argbValues = _palette.Select(c => c.ColourBrush.Color.ToUInt32()).ToList();
        return dataRepository.SaveDataAsync(argbValues, DataStorageKeys.Palette);
    }
}
