/*
 * Dialog model with two brushes, smoothest and darkest, that are supplied at construction and
 * read-only afterwards.
 */
using Avalonia.Media.Immutable;

namespace DormeTia.ViewModels;

public class CalibrateColourViewModel(
    ImmutableSolidColorBrush smoothest,
    ImmutableSolidColorBrush darkest) : ConfirmViewModelBase
{
    public ImmutableSolidColorBrush Smoothest { get; } = smoothest;
    public ImmutableSolidColorBrush Darkest { get; } = darkest;
}
