/*
 * Avalonia window code-behind that builds its markup and closes itself on a routed event.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace DormeTia.Views;

public partial class ErrorWindow : Window
{
    public ErrorWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Ignores both arguments and closes this window whenever the handler is invoked.
    /// </summary>
    private void Close_Window_Clicked(object? sender, RoutedEventArgs e)
    {
        Close();
    }
}
