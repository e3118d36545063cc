/*
 * Dialog window whose OK button marks the bound view model as confirmed before closing, while
 * Cancel closes without touching it.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using DormeTia.ViewModels;

namespace DormeTia.Views;
public partial class ExportChannelsWindow : Window
{
    public ExportChannelsWindow()
    {
        InitializeComponent();
    }

    private void Cancel_Clicked(object? sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Ok_Clicked(object? sender, RoutedEventArgs e)
    {
        // With any other DataContext, including null, OK still closes but nothing is confirmed.
        if (DataContext is ExportChannelsViewModel viewModel)
            viewModel.IsConfirmed = true;

        Close();
    }
}
