/*
 * Draws a ring of dots on a canvas and spins the whole canvas to show that work is in progress.
 * Layout properties rebuild the dots only once the control is loaded, and the Loaded event builds
 * them the first time. Each rebuild restarts the rotation when IsActive is true. IsActive starts
 * or stops the Storyboard, and unloading stops it. The Storyboard field holds at most one
 * animation because every start stops the previous one first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Application = System.Windows.Application;
using Size = System.Windows.Size;

namespace BRAVANIA.Controls.Wpf.Controls;

/// <summary>
/// 12개의 Ellipse로 원형 배치한 뒤 Storyboard로 전체 회전하는 로딩 스피너.
/// </summary>
public partial class BRAVANIALoadingSpinner : UserControl
{
    /// <summary>
    /// The current rotation, or null when stopped; only StartAnimation and StopAnimation write it.
    /// </summary>
    private Storyboard? _storyboard;

    /// <summary>
    /// Setting this to true starts the rotation at once, even before the dots have been built;
    /// setting it to false stops it.
    /// </summary>
    public static readonly DependencyProperty IsActiveProperty =
        DependencyProperty.Register(nameof(IsActive), typeof(bool), typeof(BRAVANIALoadingSpinner),
            new FrameworkPropertyMetadata(false, OnIsActiveChanged));

    /// <summary>
    /// RebuildSpokes draws any value below 4 as 4 spokes, so 0 or a negative count still shows a
    /// ring.
    /// </summary>
    public static readonly DependencyProperty SpokeCountProperty =
        DependencyProperty.Register(nameof(SpokeCount), typeof(int), typeof(BRAVANIALoadingSpinner),
            new FrameworkPropertyMetadata(12, OnLayoutPropertyChanged));

    /// <summary>
    /// When null, the rebuild falls back to the application's "Brush.Accent" resource, or to
    /// DodgerBlue if that is missing.
    /// </summary>
    public static readonly DependencyProperty SpokeColorProperty =
        DependencyProperty.Register(nameof(SpokeColor), typeof(Brush), typeof(BRAVANIALoadingSpinner),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnLayoutPropertyChanged));

    public static readonly DependencyProperty SpokeDiameterProperty =
        DependencyProperty.Register(nameof(SpokeDiameter), typeof(double), typeof(BRAVANIALoadingSpinner),
            new FrameworkPropertyMetadata(4.0, OnLayoutPropertyChanged));

    public static readonly DependencyProperty DiameterProperty =
        DependencyProperty.Register(nameof(Diameter), typeof(double), typeof(BRAVANIALoadingSpinner),
            new FrameworkPropertyMetadata(40.0, OnLayoutPropertyChanged));

    public BRAVANIALoadingSpinner()
    {
        InitializeComponent();

        // Builds the dots on first load, because the layout callback skips rebuilding until the
        // control is loaded. On a reload this also restarts the rotation if IsActive is still
        // true.
        Loaded += (_, _) => RebuildSpokes();
        // Stops the storyboard when the control leaves the visual tree; Loaded restarts it through
        // RebuildSpokes.
        Unloaded += (_, _) => StopAnimation();
    }

    public bool IsActive
    {
        get => (bool)GetValue(IsActiveProperty);
        set => SetValue(IsActiveProperty, value);
    }

    public int SpokeCount
    {
        get => (int)GetValue(SpokeCountProperty);
        set => SetValue(SpokeCountProperty, value);
    }

    public Brush? SpokeColor
    {
        get => (Brush?)GetValue(SpokeColorProperty);
        set => SetValue(SpokeColorProperty, value);
    }

    public double SpokeDiameter
    {
        get => (double)GetValue(SpokeDiameterProperty);
        set => SetValue(SpokeDiameterProperty, value);
    }

    public double Diameter
    {
        get => (double)GetValue(DiameterProperty);
        set => SetValue(DiameterProperty, value);
    }

    private static void OnIsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var spinner = (BRAVANIALoadingSpinner)d;
        if ((bool)e.NewValue)
            spinner.StartAnimation();
        else
            spinner.StopAnimation();
    }

    /// <summary>
    /// Changes made before loading are skipped here, since the Loaded handler rebuilds with the
    /// current values anyway.
    /// </summary>
    private static void OnLayoutPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var spinner = (BRAVANIALoadingSpinner)d;
        if (spinner.IsLoaded)
            spinner.RebuildSpokes();
    }

    private void RebuildSpokes()
    {
        // Clearing first replaces every dot, so repeated rebuilds never stack duplicates.
        PART_Canvas.Children.Clear();

        var count = Math.Max(4, SpokeCount);
        var diameter = Diameter;
        var spokeDiameter = SpokeDiameter;
        // The dot centres lie on a circle inset by half a dot, so the outer dot edges touch the
        // canvas bounds. With the defaults of 40 and 4, the radius is 18 around the centre (20,
        // 20).
        var radius = (diameter - spokeDiameter) / 2.0;
        var centerX = diameter / 2.0;
        var centerY = diameter / 2.0;

        PART_Canvas.Width = diameter;
        PART_Canvas.Height = diameter;

        // The theme brush is resolved only at rebuild time, so a later resource change shows only
        // after the next rebuild.
        var brush = SpokeColor ?? GetThemeBrush("Brush.Accent", Brushes.DodgerBlue);

        for (int i = 0; i < count; i++)
        {
            // Spokes run clockwise from 12 o'clock. Sin drives x, and cos is subtracted from y
            // because canvas y grows downward. With the defaults, i = 0 gives left 18, top 0 (the
            // top of the ring), and i = 3 (angle π/2) gives left 36, top 18 (the right side).
            var angle = 2.0 * Math.PI * i / count;
            var x = centerX + radius * Math.Sin(angle) - spokeDiameter / 2.0;
            var y = centerY - radius * Math.Cos(angle) - spokeDiameter / 2.0;
            // Opacity falls linearly from 1.0 toward 0.25, which forms the fading tail. With 12
            // spokes, i = 6 gives 0.625 and i = 11 gives 0.3125.
            var opacity = 1.0 - (double)i / count * 0.75;

            var ellipse = new Ellipse
            {
                Width = spokeDiameter,
                Height = spokeDiameter,
                Fill = brush,
                Opacity = opacity
            };

            Canvas.SetLeft(ellipse, x);
            Canvas.SetTop(ellipse, y);
            PART_Canvas.Children.Add(ellipse);
        }

        // A rebuild after a layout change restarts the rotation from 0 degrees.
        if (IsActive)
            StartAnimation();
    }

    private void StartAnimation()
    {
        // Stopping first keeps a single Storyboard alive, so repeated starts don't pile up
        // animations on the same property.
        StopAnimation();

        var animation = new DoubleAnimation
        {
            From = 0,
            To = 360,
            Duration = TimeSpan.FromSeconds(1.0),
            RepeatBehavior = RepeatBehavior.Forever
        };

        _storyboard = new Storyboard();
        _storyboard.Children.Add(animation);

        Storyboard.SetTarget(animation, PART_Canvas);
        // The animation targets the Angle of a RotateTransform set as the canvas RenderTransform.
        // It makes one full turn per second and repeats until stopped.
        Storyboard.SetTargetProperty(animation, new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));

        _storyboard.Begin();
    }

    private void StopAnimation()
    {
        // Does nothing when no storyboard is running.
        _storyboard?.Stop();
        _storyboard = null;
    }

    private static Brush GetThemeBrush(string resourceKey, Brush fallback)
    {
        // Returns the fallback when there is no current Application or when the key does not
        // resolve to a Brush.
        return Application.Current?.TryFindResource(resourceKey) as Brush ?? fallback;
    }
}
