/*
 * Model for saving a preset: it turns the edit history into a list of preset commands and holds a
 * name for the preset.
 */
using System.Collections.Generic;
using System.Linq;
using DormeTia.Models;
using ReactiveUI;

namespace DormeTia.ViewModels;

public class CreatePresetViewModel : ConfirmViewModelBase
{
    private string? _presetName;

    public CreatePresetViewModel(IEnumerable<History> histories)
    {
        // History entries without a command type are dropped. An empty history, or one with no
        // typed entries, gives an empty list, and then CanCreatePreset is false.
        PresetCommandList = histories
            .Where(h => h.CommandType is not null)
            .Select(h => new PresetCommandDisplay(h.CommandName, new PresetCommand(h.CommandType, h.CommandParams)))
            .ToList();
    }

    public List<PresetCommandDisplay> PresetCommandList { get; }

    public bool CanCreatePreset => PresetCommandList.Any();

    public string? PresetName
    {
        get => _presetName;
        set => this.RaiseAndSetIfChanged(ref _presetName, value);
    }
}
