/*
 * Dialog that, on OK, marks its CreatePresetViewModel as confirmed and then closes.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using DormeTia.ViewModels;

namespace DormeTia.Views;

public partial class CreatePresetWindow : Window
{
    public CreatePresetWindow()
    {
        InitializeComponent(true);
    }

    private void Ok_Clicked(object sender, RoutedEventArgs e)
    {
        // With a null or other data context, nothing is marked but the window still closes.
        if (DataContext is CreatePresetViewModel viewModel)
        {
            viewModel.IsConfirmed = true;
        }

        this.Close();
    }
}
