/*
 * Lets the user pick or edit a tone curve and see it applied to a preview image. The constructor
 * lists the provider's curves with a new or passed-in curve at the front and selects it. Selecting
 * it goes through the SelectedCurve setter, which loads that curve's points into Input and Output.
 * UpdatePreview builds a throwaway curve from the current Input and Output, runs a
 * CurveImageCommand through the command bus on a copy of the base image, and swaps the resulting
 * bitmap into PreviewImage. Passing in a curve turns on edit mode and a save label; otherwise the
 * label reads as apply.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using DormeTia.Core;
using DormeTia.Core.Curves;
using DormeTia.Core.ImageCommands;
using DormeTia.Extensions;
using DormeTia.Services;
using ReactiveUI;

namespace DormeTia.ViewModels;

public class CurvesWindowViewModel : ConfirmViewModelBase
{
    private string _confirmActionLabel;
    private string _customCurveName;
    private ObservableCollection<int> _input;
    private ObservableCollection<int> _output;
    private Bitmap _previewImage;
    private readonly DnsImage _basePreviewImage;
    private readonly ICommandBus _commandBus;
    private readonly ICurvesProvider _curvesProvider;
    private Curve _selectedCurve;
    private ObservableCollection<Curve> _userCurves;

    public CurvesWindowViewModel(ICurvesProvider curvesProvider, ICommandBus commandBus, DnsImage previewImage,
        Curve? curve = null)
    {
        _curvesProvider = curvesProvider;
        _commandBus = commandBus;
        // Both start as the identity endpoints 0 and 255, and are replaced when SelectedCurve is
        // assigned below.
        _input = new ObservableCollection<int> { 0, 255 };
        _output = new ObservableCollection<int> { 0, 255 };

        // Without a curve argument, an identity curve (0 maps to 0, 255 maps to 255) with a fresh
        // id is created, then inserted at index 0 so it is listed first and selected.
        var newCurve = curve ?? new Curve(Guid.NewGuid(), "New Curve", [0, 255], [0, 255], null);
        var curves = _curvesProvider.GetCurves().ToList();
        curves.Insert(0, newCurve);
        _userCurves = new ObservableCollection<Curve>(curves);

        // Assigned through the property rather than the field so that UpdateCurve runs and Input
        // and Output take this curve's points.
        SelectedCurve = newCurve;
        CustomCurveName = newCurve.Name;
        ConfirmActionLabel = curve != null
            ? LocalizationManager.Instance["Button_SaveCurve"]
            : LocalizationManager.Instance["Button_ApplyCurve"];

        // IsEditMode is a plain auto-property with no change notification, so it and IsNotEditMode
        // are fixed here for binding.
        IsEditMode = curve != null;
        _basePreviewImage = previewImage;
        // The base image is kept unchanged so that every preview is derived from it, not from the
        // previous preview.
        PreviewImage = _basePreviewImage.Mat.ToAvaloniaBitmap();
    }

    public bool IsEditMode { get; set; }

    public bool IsNotEditMode => !IsEditMode;

    public Bitmap PreviewImage
    {
        get => _previewImage;
        set => this.RaiseAndSetIfChanged(ref _previewImage, value);
    }

    public string CustomCurveName
    {
        get => _customCurveName;
        set => this.RaiseAndSetIfChanged(ref _customCurveName, value);
    }

    public string ConfirmActionLabel
    {
        get => _confirmActionLabel;
        set => this.RaiseAndSetIfChanged(ref _confirmActionLabel, value);
    }

    public ObservableCollection<Curve> UserCurves
    {
        get => _userCurves;
        set => this.RaiseAndSetIfChanged(ref _userCurves, value);
    }

    public ObservableCollection<int> Input
    {
        get => _input;
        set => this.RaiseAndSetIfChanged(ref _input, value);
    }

    public ObservableCollection<int> Output
    {
        get => _output;
        set => this.RaiseAndSetIfChanged(ref _output, value);
    }

    public Curve SelectedCurve
    {
        get => _selectedCurve;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedCurve, value);
            // Runs even when the value did not change; a null curve is stored but leaves Input and
            // Output as they were.
            UpdateCurve(value);
        }
    }

    private void UpdateCurve(Curve curve)
    {
        if (curve != null)
        {
            int[] inputs = curve.Input;
            int[] outputs = curve.Output;

            // Only curves with more than 20 points go through CurveSimplifier, with a tolerance of
            // 1; curves with 20 points or fewer are shown as stored.
            if (inputs.Length > 20)
            {
                (inputs, outputs) = CurveSimplifier.Simplify(inputs, outputs, 1d);
            }

            // New collections replace the old ones, so bindings are notified of a property change.
            Input = new ObservableCollection<int>(inputs);
            Output = new ObservableCollection<int>(outputs);
        }
    }

    public async Task UpdatePreview()
    {
        // The command works on a clone that is disposed when the method ends, leaving
        // _basePreviewImage for the next preview.
        using var copy = _basePreviewImage.CloneWithNewMat(_basePreviewImage.Mat);
        // The curve built here carries a fresh id and an empty name and exists only for this
        // preview.
        using var newPreview = await _commandBus.Process(new CurveImageCommand(copy, null,
            new Curve(Guid.NewGuid(), "", Input.ToArray(), Output.ToArray(), null)));
        var preview = await newPreview.Mat.ToAvaloniaBitmapAsync();
        // The replaced preview is disposed once the new one is shown, since nothing else holds it.
        var oldPreview = PreviewImage;
        PreviewImage = preview;
        oldPreview.Dispose();
    }
}
