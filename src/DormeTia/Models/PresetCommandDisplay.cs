namespace DormeTia.Models;

/// <summary>
/// A preset step with the name shown for it.
/// </summary>
public class PresetCommandDisplay(string name, PresetCommand presetCommand)
{
    public string Name { get; } = name;
    public PresetCommand PresetCommand { get; } = presetCommand;
}
