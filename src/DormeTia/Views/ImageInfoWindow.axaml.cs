/*
 * Avalonia window whose controls and layout come from its paired XAML markup.
 */
using Avalonia.Controls;

namespace DormeTia.Views;

public partial class ImageInfoWindow : Window
{
	public ImageInfoWindow() {
		// Builds the controls from the markup; without it the window is empty.
		InitializeComponent();
	}
}
