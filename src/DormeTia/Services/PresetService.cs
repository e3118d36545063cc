using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DormeTia.Core.ImageCommands;
using DormeTia.Core.IO;
using DormeTia.Models;
using Newtonsoft.Json.Linq;
using SkiaSharp;

namespace DormeTia.Services;

/// <summary>
/// Keeps one preset collection, read from the repository on first use; creating or deleting saves
/// the whole collection. Each step is stored as its command's full type name and its parameters as
/// JSON; on load every parameter is read back as the type of the matching argument of the
/// command's constructor (DnsImage first, then one argument per parameter).
/// </summary>
public class PresetService(IDataRepository dataRepository) : IPresetService
{
    private ObservableCollection<Preset>? _presets;

    public ObservableCollection<Preset> LoadPresets()
    {
        if (_presets is null)
        {
            var stored = dataRepository.LoadData<List<StoredPreset>>(DataStorageKeys.Presets) ?? [];
            _presets = new ObservableCollection<Preset>(stored.Select(Restore));
        }

        return _presets;
    }

    public Task CreatePreset(Preset preset)
    {
        LoadPresets().Add(preset);
        return SavePresets();
    }

    public Task DeletePreset(Preset preset)
    {
        var presets = LoadPresets();
        var existing = presets.FirstOrDefault(p => p.Id == preset.Id);
        if (existing is not null)
        {
            presets.Remove(existing);
        }

        return SavePresets();
    }

    private Task SavePresets()
    {
        // The snapshot is taken before saving starts, so later changes don't affect this save.
        var stored = _presets.Select(Store).ToList();
        return dataRepository.SaveDataAsync(stored, DataStorageKeys.Presets);
    }

    private static StoredPreset Store(Preset preset) => new()
    {
        Id = preset.Id,
        Name = preset.Name,
        Commands = preset.Commands.Select(c => new StoredCommand
        {
            Name = c.Name,
            CommandType = c.PresetCommand.CommandType.FullName,
            Parameters = c.PresetCommand.CommandParams?.Select(StoreParameter).ToList()
        }).ToList()
    };

    private static JToken StoreParameter(object? value) => value switch
    {
        null => JValue.CreateNull(),
        // SKColor has no settable properties, so it is kept as its ARGB value.
        SKColor colour => new JValue((uint)colour),
        _ => JToken.FromObject(value)
    };

    private static Preset Restore(StoredPreset stored) =>
        new(stored.Name, stored.Commands.Select(c => new PresetCommandDisplay(c.Name, RestoreCommand(c))).ToList())
        {
            Id = stored.Id
        };

    private static PresetCommand RestoreCommand(StoredCommand stored)
    {
        var commandType = typeof(ImageCommand).Assembly.GetType(stored.CommandType);
        if (stored.Parameters is null)
        {
            return new PresetCommand(commandType, null);
        }

        var constructorParameters = commandType.GetConstructors()[0].GetParameters();
        return new PresetCommand(commandType, stored.Parameters
            .Select((token, i) => RestoreParameter(token, constructorParameters[i + 1].ParameterType))
            .ToArray());
    }

    private static object? RestoreParameter(JToken token, Type type)
    {
        if (token.Type == JTokenType.Null)
        {
            return null;
        }

        return (Nullable.GetUnderlyingType(type) ?? type) == typeof(SKColor)
            ? new SKColor(token.ToObject<uint>())
            : token.ToObject(type);
    }

    private sealed class StoredPreset
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public List<StoredCommand> Commands { get; set; }
    }

    private sealed class StoredCommand
    {
        public string Name { get; set; }
        public string CommandType { get; set; }
        public List<JToken>? Parameters { get; set; }
    }
}
