/*
 * Code-behind for the main window that turns mouse drags over DrawingCanvas into a selection
 * rectangle held in the view model's Selection. Pressing anchors the rectangle, moving resizes it
 * while the drag flag is set, and releasing ends the drag and records the image control's current
 * size. Preset and palette list clicks are passed to the view model, and the lists are then
 * cleared. A button hides the selection.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using DormeTia.Core.Processing;
using DormeTia.Models;
using DormeTia.Services;
using DormeTia.ViewModels;
using ReactiveUI;

namespace DormeTia.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// Set on press and cleared on release, so pointer movement only resizes the selection during a
    /// drag.
    /// </summary>
    private bool _isDrawing;

    public MainWindow()
    {
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        WindowState = WindowState.Maximized;
        InitializeComponent();
    }

    private void OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (DataContext is MainWindowViewModel vm)
        {
            // The press point becomes the fixed anchor, and the selection collapses to zero size
            // there until the pointer moves.
            vm.StartPoint = e.GetPosition(DrawingCanvas);
            vm.Selection.X = vm.StartPoint.X;
            vm.Selection.Y = vm.StartPoint.Y;
            vm.Selection.Width = 0;
            vm.Selection.Height = 0;
            vm.Selection.IsVisible = true;
            _isDrawing = true;
        }
    }

    private void OnPointerMoved(object? sender, PointerEventArgs e)
    {
        if (_isDrawing)
        {
            if (DataContext is MainWindowViewModel vm)
            {
                var currentPoint = e.GetPosition(DrawingCanvas);
                // Min and Abs keep the size non-negative for drags in any direction: with a start
                // of (100,50) and a current point of (40,80), this gives X=40, Y=50, Width=60,
                // Height=30.
                vm.Selection.X = Math.Min(currentPoint.X, vm.StartPoint.X);
                vm.Selection.Y = Math.Min(currentPoint.Y, vm.StartPoint.Y);
                vm.Selection.Width = Math.Abs(currentPoint.X - vm.StartPoint.X);
                vm.Selection.Height = Math.Abs(currentPoint.Y - vm.StartPoint.Y);
            }
        }
    }

    private void OnPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        _isDrawing = false; // Stop drawing

        if (DataContext is MainWindowViewModel vm)
        {
            // The image's laid-out size at release goes to the view model alongside the finished
            // selection.
            vm.ScaledWidth = ImageControl.Bounds.Width;
            vm.ScaledHeight = ImageControl.Bounds.Height;
        }
    }

    private void Presets_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (sender is ListBox listBox)
        {
            var selectedPreset = listBox.SelectedItem as Preset;
            // Subscribing is what runs the reactive command. Clearing the selection lets the same
            // preset be clicked again, and the null check ignores the change event that clearing
            // raises.
            if (selectedPreset is not null)
            {
                (DataContext as MainWindowViewModel)?.ApplyPresetCommand.Execute(selectedPreset).Subscribe();

                // Deselect
                PresetsListBox.SelectedItem = null;
            }
        }
    }

    private void Palette_OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (sender is ListBox listBox)
        {
            var selectedColour = listBox.SelectedItem as PaletteColour;
            // Clearing the selection lets the same colour be chosen again.
            if (selectedColour is not null)
            {
                var vm = DataContext as MainWindowViewModel;

                vm.SelectedColor = selectedColour.ColourBrush.Color;

                // Deselect
                Palette.SelectedItem = null;
            }
        }
    }

    private void Button_OnClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (DataContext is MainWindowViewModel vm)
        {
            // Only visibility changes, so the rectangle's position and size stay as they were.
            vm.Selection.IsVisible = false;
        }
    }
}
