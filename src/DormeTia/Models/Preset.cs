using System;
using System.Collections.Generic;

namespace DormeTia.Models;

/// <summary>
/// A named list of steps. Each new preset gets a fresh Id; a loaded one keeps the Id it was stored
/// with.
/// </summary>
public class Preset(string name, List<PresetCommandDisplay> commands)
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public string Name { get; } = name;
    public List<PresetCommandDisplay> Commands { get; } = commands;
}
