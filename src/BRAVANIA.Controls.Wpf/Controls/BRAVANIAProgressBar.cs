/*
 * Renders a progress bar by sizing an inner fill element to where Value sits between MinValue and
 * MaxValue. The fill grows from the left when horizontal or from the bottom when vertical. Changes
 * to Value, the range, the orientation or the display type, and every resize, run UpdateFill.
 * UpdateFill clamps the value, sizes the fill from the track's actual size, and then refreshes the
 * optional label. Brush and border properties are written straight to their named parts from
 * change callbacks.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BRAVANIA.Controls.Wpf.Controls;

/// <summary>
/// Value/MinValue/MaxValue 기반의 커스터마이징 가능한 Progress Bar.
/// Fill 너비는 SizeChanged/PropertyChanged 시 즉시 갱신 (Binding 기반 Design X).
/// </summary>
public partial class BRAVANIAProgressBar : UserControl
{
    /// <summary>
    /// Values outside MinValue..MaxValue are stored as set but drawn and labelled clamped.
    /// </summary>
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(nameof(Value), typeof(double), typeof(BRAVANIAProgressBar),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, OnValueChanged));

    public static readonly DependencyProperty MinValueProperty =
        DependencyProperty.Register(nameof(MinValue), typeof(double), typeof(BRAVANIAProgressBar),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, OnValueChanged));

    public static readonly DependencyProperty MaxValueProperty =
        DependencyProperty.Register(nameof(MaxValue), typeof(double), typeof(BRAVANIAProgressBar),
            new FrameworkPropertyMetadata(100.0, FrameworkPropertyMetadataOptions.AffectsRender, OnValueChanged));

    public static readonly DependencyProperty OrientationProperty =
        DependencyProperty.Register(nameof(Orientation), typeof(Orientation), typeof(BRAVANIAProgressBar),
            new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsRender, OnValueChanged));

    public static readonly DependencyProperty ProgressBrushProperty =
        DependencyProperty.Register(nameof(ProgressBrush), typeof(Brush), typeof(BRAVANIAProgressBar),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnProgressBrushChanged));

    public static readonly DependencyProperty TrackBrushProperty =
        DependencyProperty.Register(nameof(TrackBrush), typeof(Brush), typeof(BRAVANIAProgressBar),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnTrackBrushChanged));

    /// <summary>
    /// Changing this reruns UpdateFill, so the label switches at once.
    /// </summary>
    public static readonly DependencyProperty DisplayTypeProperty =
        DependencyProperty.Register(nameof(DisplayType), typeof(ProgressDisplayType), typeof(BRAVANIAProgressBar),
            new FrameworkPropertyMetadata(ProgressDisplayType.None, OnValueChanged));

    public static readonly DependencyProperty CornerRadiusProperty =
        DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(BRAVANIAProgressBar),
            new FrameworkPropertyMetadata(new CornerRadius(4)));

    public static readonly DependencyProperty ShowBorderProperty =
        DependencyProperty.Register(nameof(ShowBorder), typeof(bool), typeof(BRAVANIAProgressBar),
            new FrameworkPropertyMetadata(false, OnShowBorderChanged));

    public BRAVANIAProgressBar()
    {
        InitializeComponent();
        // The fill size comes from the track's ActualWidth or ActualHeight, which are 0 before
        // layout, so every resize recomputes it.
        SizeChanged += (_, _) => UpdateFill();
    }

    public double Value
    {
        get => (double)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public double MinValue
    {
        get => (double)GetValue(MinValueProperty);
        set => SetValue(MinValueProperty, value);
    }

    public double MaxValue
    {
        get => (double)GetValue(MaxValueProperty);
        set => SetValue(MaxValueProperty, value);
    }

    public Orientation Orientation
    {
        get => (Orientation)GetValue(OrientationProperty);
        set => SetValue(OrientationProperty, value);
    }

    public Brush? ProgressBrush
    {
        get => (Brush?)GetValue(ProgressBrushProperty);
        set => SetValue(ProgressBrushProperty, value);
    }

    public Brush? TrackBrush
    {
        get => (Brush?)GetValue(TrackBrushProperty);
        set => SetValue(TrackBrushProperty, value);
    }

    public ProgressDisplayType DisplayType
    {
        get => (ProgressDisplayType)GetValue(DisplayTypeProperty);
        set => SetValue(DisplayTypeProperty, value);
    }

    public CornerRadius CornerRadius
    {
        get => (CornerRadius)GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }

    public bool ShowBorder
    {
        get => (bool)GetValue(ShowBorderProperty);
        set => SetValue(ShowBorderProperty, value);
    }

    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((BRAVANIAProgressBar)d).UpdateFill();
    }

    /// <summary>
    /// A null brush is ignored, so clearing ProgressBrush keeps the last brush on the fill.
    /// </summary>
    private static void OnProgressBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var bar = (BRAVANIAProgressBar)d;
        if (e.NewValue is Brush brush)
            bar.PART_Fill.Background = brush;
    }

    /// <summary>
    /// Same rule as the progress brush: a null value leaves the track background unchanged.
    /// </summary>
    private static void OnTrackBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var bar = (BRAVANIAProgressBar)d;
        if (e.NewValue is Brush brush)
            bar.PART_Track.Background = brush;
    }

    /// <summary>
    /// Collapsed rather than Hidden, so the border takes no layout space when off.
    /// </summary>
    private static void OnShowBorderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var show = (bool)e.NewValue;
        ((BRAVANIAProgressBar)d).PART_Border.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
    }

    private void UpdateFill()
    {
        var range = MaxValue - MinValue;
        // An empty or inverted range (MaxValue <= MinValue) returns before any update. This leaves
        // the fill and label as they were instead of dividing by zero or a negative span.
        if (range <= 0)
            return;

        // Example: with Min 0 and Max 100, a Value of 150 clamps to 100 and gives ratio 1. A Value
        // of 25 gives ratio 0.25, so a 200-wide track gets a 50-wide fill.
        var clamped = Math.Max(MinValue, Math.Min(MaxValue, Value));
        var ratio = (clamped - MinValue) / range;

        if (Orientation == Orientation.Horizontal)
        {
            PART_Fill.HorizontalAlignment = HorizontalAlignment.Left;
            PART_Fill.VerticalAlignment = VerticalAlignment.Stretch;
            PART_Fill.Width = PART_Track.ActualWidth * ratio;
            // NaN clears any explicit height left from a vertical layout, so Stretch can fill the
            // track's height again.
            PART_Fill.Height = double.NaN;
        }
        else
        {
            PART_Fill.HorizontalAlignment = HorizontalAlignment.Stretch;
            // Bottom alignment makes the vertical fill grow upward from the bottom edge.
            PART_Fill.VerticalAlignment = VerticalAlignment.Bottom;
            // NaN drops any explicit width left from a horizontal layout, so Stretch can fill the
            // track's width.
            PART_Fill.Width = double.NaN;
            PART_Fill.Height = PART_Track.ActualHeight * ratio;
        }

        UpdateText(clamped, ratio);
    }

    private void UpdateText(double clamped, double ratio)
    {
        // There is no default case, so a display type outside these three leaves the label
        // unchanged.
        switch (DisplayType)
        {
            case ProgressDisplayType.None:
                PART_Text.Visibility = Visibility.Collapsed;
                break;

            case ProgressDisplayType.Percent:
                PART_Text.Visibility = Visibility.Visible;
                // Rounded to a whole percent using the invariant culture; a ratio of 0.256 shows
                // "26%".
                PART_Text.Text = (ratio * 100.0).ToString("F0", CultureInfo.InvariantCulture) + "%";
                break;

            case ProgressDisplayType.Value:
                PART_Text.Visibility = Visibility.Visible;
                // Shows the clamped value, not the raw one, with one decimal and a dot separator.
                // For example, 42.27 shows "42.3", and 150 above a max of 100 shows "100.0".
                PART_Text.Text = clamped.ToString("F1", CultureInfo.InvariantCulture);
                break;
        }
    }
}
