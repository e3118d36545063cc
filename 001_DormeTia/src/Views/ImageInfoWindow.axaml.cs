using Avalonia.Controls;

namespace DormeTia.Views;

/// <summary>
/// Window for the ImageInfoViewModel lists; headings bind to LocalizationManager.Instance.
/// </summary>
public class ImageInfoWindow : Window
{
	public ImageInfoWindow() {
		InitializeComponent();
	}

	/// <summary>
	/// Passing false skips loading the XAML.
	/// </summary>
	public void InitializeComponent(bool loadXaml = true)
	{
		if (loadXaml)
		{
			global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
		}
	}
}
