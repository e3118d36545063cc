/*
 * Update prompt window: its Update button opens a download address through the window's launcher,
 * and its Close button closes the window.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace DormeTia.Views;

public partial class UpdateWindow : Window
{
    public UpdateWindow()
    {
        InitializeComponent();
    }

    private async void Update_OnClick(object? sender, RoutedEventArgs e)
    {
        // The address comes from the DORMETIA_DOWNLOAD_URL environment variable, with a built-in
        // default used when the variable is unset.
        var uri = new Uri(Environment.GetEnvironmentVariable("DORMETIA_DOWNLOAD_URL") ?? "https://updates.example/download");
        await Launcher.LaunchUriAsync(uri);
    }
    private void Close(object? sender, RoutedEventArgs e)
    {
        Close();
    }
}
