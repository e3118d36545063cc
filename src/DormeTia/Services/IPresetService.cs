/*
 * Contract for loading presets as an observable collection and for creating and deleting them
 * asynchronously.
 */
using System.Collections.ObjectModel;
using DormeTia.Models;

namespace DormeTia.Services;

public interface IPresetService
{
    ObservableCollection<Preset> LoadPresets();
    Task CreatePreset(Preset preset);
    Task DeletePreset(Preset preset);
}
