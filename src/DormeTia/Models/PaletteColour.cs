/*
 * Holds one palette colour as an immutable solid brush built once.
 */
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace DormeTia.Models;

public class PaletteColour(Color colour)
{
    public ImmutableSolidColorBrush ColourBrush { get; } = new(colour);
}
