using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using DormeTia.ViewModels;
using DormeTia.Services;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using DormeTia.Core.Processing;
using ReactiveUI;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace DormeTia.Views;

public partial class MainWindow : Window
{
}
