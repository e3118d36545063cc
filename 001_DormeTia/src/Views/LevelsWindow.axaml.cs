using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Interactivity;
using DormeTia.ViewModels;

namespace DormeTia.Views
{
    public class LevelsWindow : Window
    {
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.1.4.0")]
        internal Image ImageControl;

        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.1.4.0")]
        internal Slider BrightnessSlider;

        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.1.4.0")]
        internal Slider ContrastSlider;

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

        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.1.4.0")]
        [ExcludeFromCodeCoverage]
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
                AvaloniaXamlLoader.Load(this);
            INameScope nameScope = this.FindNameScope();
            ImageControl = nameScope?.Find<Image>(nameof(ImageControl));
            BrightnessSlider = nameScope?.Find<Slider>(nameof(BrightnessSlider));
            ContrastSlider = nameScope?.Find<Slider>(nameof(ContrastSlider));
        }
    }
}
