/*
 * Contract for reading the colour palette as an observable collection and for adding or clearing
 * its colours asynchronously.
 */
using System.Collections.ObjectModel;
using Avalonia.Media;
using DormeTia.Models;

namespace DormeTia.Services;

public interface IPaletteService
{
    ObservableCollection<PaletteColour> LoadPalette();
    Task AddToPalette(PaletteColour colour);
    Task AddToPalette(Color color);
    Task ClearPalette();
}
