using Avalonia.Controls;
using Avalonia.Interactivity;

namespace DormeTia.Views;

public partial class AboutWindow : Window
{
    public AboutWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Shown only once a newer version was found; opens the download window over this one.
    /// </summary>
    private async void Download_OnClick(object? sender, RoutedEventArgs e)
    {
        await new UpdateWindow().ShowDialog(this);
    }
}
