/*
 * Dialog bound to a LevelsViewModel, where OK sets the view model's IsConfirmed flag before
 * closing and Cancel just closes, so the flag stays unchanged unless OK is clicked.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using DormeTia.ViewModels;

namespace DormeTia.Views
{
    public partial class LevelsWindow : Window
    {
        public LevelsWindow(LevelsViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }

        private void Ok_Clicked(object? sender, RoutedEventArgs e)
        {
            if (DataContext is LevelsViewModel vm)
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
}
