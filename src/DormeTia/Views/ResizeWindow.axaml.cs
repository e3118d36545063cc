/*
 * Dialog with nine position buttons, where clicking one highlights it and dims the rest; OK flags
 * the view model as confirmed before closing, while Cancel just closes.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using DormeTia.ViewModels;

namespace DormeTia.Views;

public partial class ResizeWindow : Window
{
    private static readonly SolidColorBrush OffBg = new(new Color(51, 255, 255, 255));
    /// <summary>
    /// Unlike the shared OffBg, each read builds a new brush.
    /// </summary>
    private static SolidColorBrush OnBg => new(new Color(255, 33, 150, 243));
    
    public ResizeWindow()
    {
        InitializeComponent();
        // The middle button starts out highlighted.
        Middle.Background = OnBg;
    }
    
    private void Ok_Clicked(object sender, RoutedEventArgs e)
    {
        if(DataContext is ResizeWindowViewModel vm)
        {
            // Cancel never sets this flag.
            vm.IsConfirmed = true;
        }
        Close();
    }

    private void Button_OnClick(object? sender, RoutedEventArgs e)
    {
        if(sender is Button button)
        {
            // Dimming all nine first leaves only the clicked button highlighted.
            TopLeft.Background = OffBg;
            Top.Background = OffBg;
            TopRight.Background = OffBg;
            Left.Background = OffBg;
            Middle.Background = OffBg;
            Right.Background = OffBg;
            BottomLeft.Background = OffBg;
            Bottom.Background = OffBg;
            BottomRight.Background = OffBg;
            
            button.Background = OnBg;
        }
    }
    
    private void Cancel_OnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
