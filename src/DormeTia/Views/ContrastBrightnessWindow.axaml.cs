/*
 * A dialog bound to the given view model where OK sets its IsConfirmed flag before closing and
 * Cancel just closes.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using DormeTia.ViewModels;

namespace DormeTia.Views;

public partial class ContrastBrightnessWindow : Window
{
    public ContrastBrightnessWindow(ContrastBrightnessViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
    }

    private void Ok_Clicked(object? sender, RoutedEventArgs e)
    {
        // If DataContext has been replaced by another type, the window still closes but nothing is
        // confirmed.
        if (DataContext is ContrastBrightnessViewModel vm)
        {
            vm.IsConfirmed = true;
        }
        Close();
    }

    private void Cancel_OnClick(object? sender, RoutedEventArgs e)
    {
        Close();
    }
}
