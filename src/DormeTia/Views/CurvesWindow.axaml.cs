/*
 * Lets the user edit a tone curve on a canvas by dragging, adding and deleting control points. The
 * view keeps canvas-space copies of the points in _inputPoints, parallel to the view model's Input
 * and Output lists of 0–255 values. Every edit changes both at the same index so they stay
 * aligned. After each change DrawCurves rebuilds the canvas from scratch (grid, spline curve from
 * SplineInterpolation.CreateLUT, point markers) and then asks the view model to update its
 * preview.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using DormeTia.Core.Curves;
using DormeTia.ViewModels;

namespace DormeTia.Views;

public partial class CurvesWindow : Window
{
  /// <summary>
  /// Index shared by _inputPoints and the view model lists for the point being dragged or last
  /// selected, with -1 meaning none. It survives pointer release, so Delete can still act on it.
  /// </summary>
  private int _selectedIndex = -1;
  /// <summary>
  /// Control points in canvas coordinates, kept sorted by X, with Y growing downward.
  /// </summary>
  private List<Point> _inputPoints;
  private Point? _selectedPoint;

  public CurvesWindow(CurvesWindowViewModel vm)
  {
    InitializeComponent();
    DataContext = vm;

    CurvesCanvas.PointerPressed += OnCanvasPointerPressed;
    CurvesCanvas.PointerMoved += OnCanvasPointerMoved;
    CurvesCanvas.PointerReleased += OnCanvasPointerReleased;
    KeyDown += OnKeyDown;

    // Loading must come before drawing, because DrawCurves reads _inputPoints.
    LoadCurve();
    DrawCurves();
  }

  private void OnCanvasPointerPressed(object sender, PointerPressedEventArgs e)
  {
    var point = e.GetPosition(CurvesCanvas);
    var tolerance = 6.0;

    _selectedPoint = null;
    _selectedIndex = -1;

    // A hit on an existing point within 6 units takes priority over inserting a new one, and the
    // first match in list order wins.
    for (var i = 0; i < _inputPoints.Count; i++)
      if (GetDistance(_inputPoints[i], point) < tolerance)
      {
        _selectedPoint = _inputPoints[i];
        _selectedIndex = i;
        return;
      }

    if (DataContext is not CurvesWindowViewModel vm) return;

    // Otherwise a click counts as on the curve when its Y lies within tolerance of the curve at
    // that X. The LUT value is flipped with 255 minus it because canvas Y grows downward. For
    // example, LUT 200 at X 100 puts the curve at Y 55, so a click at (100, 58) inserts a point.
    var lut = SplineInterpolation.CreateLUT(vm.Input.ToArray(), vm.Output.ToArray());
    var inputValue = (int)Math.Clamp(point.X, 0, 255);
    var curvePoint = lut[inputValue];
    var yDistance = Math.Abs(point.Y - (255 - curvePoint));
    if (yDistance < tolerance)
    {
      // The new point goes before the first point with a larger X, which keeps the list sorted. If
      // there is no such point, it is appended.
      var insertIndex = _inputPoints.Count;
      for (var i = 0; i < _inputPoints.Count; i++)
      {
        if (!(point.X < _inputPoints[i].X)) continue;
        insertIndex = i;
        break;
      }

      AddNewPoint(point, insertIndex);
      DrawCurves();
      return;
    }
  }

  private void OnCanvasPointerMoved(object sender, PointerEventArgs e)
  {
    if (!_selectedPoint.HasValue || _selectedIndex < 0) return;

    var point = e.GetPosition(CurvesCanvas);

    // Clamping X one unit inside the neighbours keeps points strictly ordered by X. The first and
    // last points are bounded only by the canvas.
    var minX = _selectedIndex > 0 ? _inputPoints[_selectedIndex - 1].X + 1 : 0;
    var maxX = _selectedIndex < _inputPoints.Count - 1
      ? _inputPoints[_selectedIndex + 1].X - 1
      : CurvesCanvas.Width;
    var constrainedX = Math.Clamp(point.X, minX, maxX);

    var constrainedY = Math.Clamp(point.Y, 0, CurvesCanvas.Height);

    _inputPoints[_selectedIndex] = new Point(constrainedX, constrainedY);

    if (DataContext is CurvesWindowViewModel vm)
    {
      // Converts canvas position to 0–255 values. For example, on a 256-wide canvas X 128 gives
      // 128*255/256 = 127.5, which truncates to 127.
      vm.Input[_selectedIndex] = (int)(constrainedX * 255 / CurvesCanvas.Width);
      vm.Output[_selectedIndex] = (int)((CurvesCanvas.Height - constrainedY) * 255 / CurvesCanvas.Height);
    }

    DrawCurves();
  }

  private void OnCanvasPointerReleased(object sender, PointerReleasedEventArgs e)
  {
    // Only dragging stops here, while _selectedIndex is kept for the Delete key.
    _selectedPoint = null;
  }

  private void OnKeyDown(object sender, KeyEventArgs e)
  {
    // The first and last points cannot be removed, so the curve always keeps its two end points.
    if ((e.Key == Key.Delete || e.Key == Key.Back)
        && _selectedIndex > 0 && _selectedIndex < _inputPoints.Count - 1)
    {
      _inputPoints.RemoveAt(_selectedIndex);

      if (DataContext is CurvesWindowViewModel vm)
      {
        vm.Input.RemoveAt(_selectedIndex);
        vm.Output.RemoveAt(_selectedIndex);
      }

      _selectedIndex = -1;
      _selectedPoint = null;
      DrawCurves();
    }
  }

  private void LoadCurve()
  {
    if (DataContext is not CurvesWindowViewModel viewModel) return;

    // Maps 0–255 input and output values to canvas coordinates, inverting output so that 255 sits
    // at the top.
    _inputPoints = viewModel.Input
      .Select((x, i) => new Point(
        x * CurvesCanvas.Width / 255,
        CurvesCanvas.Height - viewModel.Output[i] * CurvesCanvas.Height / 255
      ))
      .ToList();
  }

  private void DrawCurves()
  {
    if (_inputPoints.Count == 0) return;

    CurvesCanvas.Children.Clear();
    DrawGrid();

    if (DataContext is CurvesWindowViewModel vm)
    {
      var lut = SplineInterpolation.CreateLUT(vm.Input.ToArray(), vm.Output.ToArray());
      var polyline = new Polyline
      {
        Stroke = Brushes.White,
        StrokeThickness = 2
      };

      // Draws one vertex per LUT entry at x 0–255, flipped vertically.
      for (var x = 0; x < 256; x++) polyline.Points.Add(new Point(x, 255 - lut[x]));


      CurvesCanvas.Children.Add(polyline);
    }

    foreach (var point in _inputPoints)
    {
      var rectangle = new Rectangle
      {
        Width = 6,
        Height = 6,
        Fill = Brushes.Red,
        Stroke = Brushes.White,
        StrokeThickness = 1,
        RenderTransform = new TranslateTransform(point.X - 3, point.Y - 3)
      };
      CurvesCanvas.Children.Add(rectangle);
    }

    CurvesCanvas.InvalidateVisual();

    // Refreshing the preview here means every edit reaches it.
    if (DataContext is CurvesWindowViewModel vm2) vm2.UpdatePreview();
  }


  private void DrawGrid()
  {
    // Three dashed lines each way split the canvas into quarters.
    var verticalStepHeight = CurvesCanvas.Height / 4;
    var verticalStepWidth = CurvesCanvas.Width / 4;

    for (var i = 1; i < 4; i++)
    {
      //Horizontal lines
      var line = new Line
      {
        StartPoint = new Point(0, i * verticalStepHeight),
        EndPoint = new Point(CurvesCanvas.Width, i * verticalStepHeight),
        Stroke = Brushes.Gray,
        StrokeThickness = 1,
        StrokeDashArray = new AvaloniaList<double> { 2, 2 }
      };
      CurvesCanvas.Children.Add(line);
    }

    for (var i = 1; i < 4; i++)
    {
      //Vertical lines
      var line = new Line
      {
        StartPoint = new Point(i * verticalStepWidth, 0),
        EndPoint = new Point(i * verticalStepWidth, CurvesCanvas.Height),
        Stroke = Brushes.Gray,
        StrokeThickness = 1,
        StrokeDashArray = new AvaloniaList<double> { 2, 2 }
      };
      CurvesCanvas.Children.Add(line);
    }
  }

  private double GetDistance(Point p1, Point p2)
  {
    return Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));
  }

  private void AddNewPoint(Point point, int index)
  {
    // Clamped only to the canvas, not to neighbours; the caller's insert index keeps the order.
    var constrainedX = Math.Clamp(point.X, 0, CurvesCanvas.Width);
    var constrainedY = Math.Clamp(point.Y, 0, CurvesCanvas.Height);

    _inputPoints.Insert(index, new Point(constrainedX, constrainedY));

    if (DataContext is CurvesWindowViewModel vm)
    {
      vm.Input.Insert(index, (int)(constrainedX * 255 / CurvesCanvas.Width));
      vm.Output.Insert(index, (int)((CurvesCanvas.Height - constrainedY) * 255 / CurvesCanvas.Height));
    }

    // The new point becomes selected, so the same press can drag it immediately.
    _selectedPoint = _inputPoints[index];
    _selectedIndex = index;
  }

  private void SelectingItemsControl_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
  {
    // Rebuilds _inputPoints from the view model's current lists, then redraws.
    LoadCurve();
    DrawCurves();
  }

  private void Ok_Clicked(object? sender, RoutedEventArgs e)
  {
    // IsConfirmed is set only on OK, while Cancel closes without it.
    if (DataContext is CurvesWindowViewModel viewModel)
      viewModel.IsConfirmed = true;

    Close();
  }

  private void Cancel_Clicked(object? sender, RoutedEventArgs e)
  {
    Close();
  }
}
