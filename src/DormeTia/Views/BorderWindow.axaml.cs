/*
 * Dialog over a BorderViewModel: OK sets IsConfirmed and closes, Cancel only closes, so the caller
 * reads IsConfirmed afterward.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using DormeTia.ViewModels;

namespace DormeTia.Views;

public partial class BorderWindow : Window
{
    public BorderWindow(BorderViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
    }

    private void Ok_Clicked(object? sender, RoutedEventArgs e)
    {
        if (DataContext is BorderViewModel vm)
        {
            vm.IsConfirmed = true;
        }
        Close();
    }

    private void Cancel_Clicked(object? sender, RoutedEventArgs e)
    {
        // IsConfirmed stays as it was, so closing here does not count as confirmation.
        Close();
    }
}
