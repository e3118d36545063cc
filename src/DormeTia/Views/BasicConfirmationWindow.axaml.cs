/*
 * Code-behind for a confirmation dialog: OK sets the view model's IsConfirmed flag before closing,
 * while Cancel just closes, leaving the flag untouched.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using DormeTia.ViewModels;

namespace DormeTia.Views;

public partial class BasicConfirmationWindow : Window
{
    public BasicConfirmationWindow() => InitializeComponent();

    #region ButtonClicks
    private void Cancel_Clicked(object sender, RoutedEventArgs e) => Close();

    private void Ok_Clicked(object sender, RoutedEventArgs e)
    {
        // With any other DataContext, OK closes without recording confirmation.
        if(DataContext is BasicConfirmationWindowViewModel viewModel)
            viewModel.IsConfirmed = true;

        Close();
    }
    #endregion
}
