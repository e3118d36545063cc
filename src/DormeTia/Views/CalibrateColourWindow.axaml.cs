/*
 * Dialog window whose button sets IsConfirmed on its CalibrateColourViewModel, then closes.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using DormeTia.ViewModels;

namespace DormeTia.Views;

public partial class CalibrateColourWindow : Window
{
    public CalibrateColourWindow()
    {
        InitializeComponent(true);
    }

    private void Button_OnClick(object? sender, RoutedEventArgs e)
    {
        // Any other DataContext, or none, still closes the window without confirming.
        if (DataContext is CalibrateColourViewModel vm)
            vm.IsConfirmed = true;

        Close();
    }
}
