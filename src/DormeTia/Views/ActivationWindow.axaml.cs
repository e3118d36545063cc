/*
 * Code-behind that only loads the window's markup-defined layout.
 */
using Avalonia.Controls;

namespace DormeTia.Views;

public partial class ActivationWindow : Window
{
    public ActivationWindow()
    {
        InitializeComponent();
    }
}
