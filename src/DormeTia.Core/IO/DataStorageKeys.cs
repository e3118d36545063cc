namespace DormeTia.Core.IO;

public static class DataStorageKeys
{
    public const string Theme = "Theme";
    public const string Presets = "Presets";
    public const string Palette = "Palette";
    public const string Activation = "Activation";
}
