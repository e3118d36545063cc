using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using DormeTia.Core;
using DormeTia.Core.ImageCommands;
using DormeTia.Core.IO;
using DormeTia.Models;
using SkiaSharp;

namespace DormeTia.Services;

/// <summary>
/// Keeps one preset collection, read from the repository on first use; creating or deleting saves
/// the whole collection. Each step is stored as its command's full type name and its parameters as
/// JSON; on load every parameter is read back as the type of the matching argument of the
/// command's constructor (DnsImage first, then one argument per parameter). A stored preset with
/// a step that can no longer be rebuilt is left out.
/// </summary>
public class PresetService(IDataRepository dataRepository) : IPresetService
{
    private static readonly JsonSerializerOptions ParameterOptions = new()
    {
        NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
    };

    private ObservableCollection<Preset>? _presets;

    public ObservableCollection<Preset> LoadPresets()
    {
        if (_presets is null)
        {
            var stored = dataRepository.LoadData<List<StoredPreset>>(DataStorageKeys.Presets) ?? [];
            _presets = new ObservableCollection<Preset>(stored.Select(Restore).Where(p => p is not null));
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
            CommandType = c.PresetCommand.CommandType?.FullName,
            Parameters = c.PresetCommand.CommandParams?.Select(StoreParameter).ToList()
        }).ToList()
    };

    private static JsonElement StoreParameter(object? value) => value switch
    {
        null => JsonSerializer.SerializeToElement<object?>(null),
        // SKColor has no settable properties, so it is kept as its ARGB value.
        SKColor colour => JsonSerializer.SerializeToElement((uint)colour),
        _ => JsonSerializer.SerializeToElement(value, value.GetType(), ParameterOptions)
    };

    private static Preset? Restore(StoredPreset stored)
    {
        var commands = new List<PresetCommandDisplay>();
        foreach (var storedCommand in stored.Commands ?? [])
        {
            var command = RestoreCommand(storedCommand);
            if (command is null)
            {
                return null;
            }

            commands.Add(new PresetCommandDisplay(storedCommand.Name, command));
        }

        return new Preset(stored.Name, commands) { Id = stored.Id };
    }

    private static PresetCommand? RestoreCommand(StoredCommand stored)
    {
        var commandType = string.IsNullOrEmpty(stored.CommandType)
            ? null
            : typeof(ImageCommand).Assembly.GetType(stored.CommandType, throwOnError: false);
        if (commandType is null || commandType.IsAbstract || !typeof(ImageCommand).IsAssignableFrom(commandType))
        {
            return null;
        }

        if (stored.Parameters is null)
        {
            return new PresetCommand(commandType, null);
        }

        var constructorParameters = commandType.GetConstructors()
            .Select(c => c.GetParameters())
            .FirstOrDefault(p => p.Length == stored.Parameters.Count + 1 && p[0].ParameterType == typeof(DnsImage));
        if (constructorParameters is null)
        {
            return null;
        }

        try
        {
            var parameters = stored.Parameters
                .Select((element, i) => RestoreParameter(element, constructorParameters[i + 1].ParameterType))
                .ToArray();
            return new PresetCommand(commandType, parameters);
        }
        catch (Exception e) when (e is JsonException or InvalidOperationException or NotSupportedException
                                      or FormatException)
        {
            return null;
        }
    }

    private static object? RestoreParameter(JsonElement element, Type type)
    {
        if (element.ValueKind is JsonValueKind.Null or JsonValueKind.Undefined)
        {
            return null;
        }

        if ((Nullable.GetUnderlyingType(type) ?? type) == typeof(SKColor))
        {
            return new SKColor(element.GetUInt32());
        }

        return element.Deserialize(type, ParameterOptions);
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
        public List<JsonElement>? Parameters { get; set; }
    }
}
