/*
 * Draws an LED whose State selects steady off, steady on, or blinking at BlinkInterval, 1000 ms or
 * 300 ms. Every state or color change goes through ApplyState, which stops or starts the shared
 * DispatcherTimer and calls ApplyLit. ApplyLit builds a radial gradient core from OnColor or
 * OffColor and sets highlight, glow and drop shadow on both the circular and the rectangular
 * parts, while UpdateShape only chooses which of the two is visible. The timer flips _blinkOn on
 * each tick; it is stopped on Unloaded and restarted through ApplyState on Loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Color = System.Windows.Media.Color;

namespace BRAVANIA.Controls.Wpf.Controls;

/// <summary>
/// LED 표시 컨트롤입니다. 라벨과 함께 표시할 수 있으며 Off / On / SlowBlink / FastBlink 상태를 제공합니다.
/// </summary>
public partial class BRAVANIALed : UserControl
{
    /// <summary>
    /// One timer serves every blinking state; it is stopped for Off, for On and on Unloaded.
    /// </summary>
    private readonly System.Windows.Threading.DispatcherTimer _blinkTimer;
    /// <summary>
    /// Current blink phase; StartBlink sets it to true, so each blink begins lit and the first tick
    /// turns it off.
    /// </summary>
    private bool _blinkOn;

    /// <summary>느린 점멸 주기(ms).</summary>
    private const int SLOW_BLINK_INTERVAL_MS = 1000;

    /// <summary>빠른 점멸 주기(ms).</summary>
    private const int FAST_BLINK_INTERVAL_MS = 300;

    public static readonly DependencyProperty StateProperty =
        DependencyProperty.Register(nameof(State), typeof(LedState), typeof(BRAVANIALed),
            new FrameworkPropertyMetadata(LedState.Off, FrameworkPropertyMetadataOptions.AffectsRender, OnStateChanged));

    public static readonly DependencyProperty LedShapeProperty =
        DependencyProperty.Register(nameof(LedShape), typeof(LedShape), typeof(BRAVANIALed),
            new FrameworkPropertyMetadata(LedShape.Circular, FrameworkPropertyMetadataOptions.AffectsRender, OnShapeChanged));

    public static readonly DependencyProperty OnColorProperty =
        DependencyProperty.Register(nameof(OnColor), typeof(Brush), typeof(BRAVANIALed),
            new FrameworkPropertyMetadata(GetThemeBrush("Brush.State.Success", Brushes.LimeGreen), FrameworkPropertyMetadataOptions.AffectsRender, OnVisualChanged));

    public static readonly DependencyProperty OffColorProperty =
        DependencyProperty.Register(nameof(OffColor), typeof(Brush), typeof(BRAVANIALed),
            new FrameworkPropertyMetadata(GetThemeBrush("Brush.Text.Disabled", Brushes.Gray), FrameworkPropertyMetadataOptions.AffectsRender, OnVisualChanged));

    public static readonly DependencyProperty LabelProperty =
        DependencyProperty.Register(nameof(Label), typeof(string), typeof(BRAVANIALed),
            new FrameworkPropertyMetadata(string.Empty));

    public static readonly DependencyProperty LabelPositionProperty =
        DependencyProperty.Register(nameof(LabelPosition), typeof(Dock), typeof(BRAVANIALed),
            new FrameworkPropertyMetadata(Dock.Right, OnLabelPositionChanged));

    public static readonly DependencyProperty LedWidthProperty =
        DependencyProperty.Register(nameof(LedWidth), typeof(double), typeof(BRAVANIALed),
            new FrameworkPropertyMetadata(double.NaN));

    public static readonly DependencyProperty LedHeightProperty =
        DependencyProperty.Register(nameof(LedHeight), typeof(double), typeof(BRAVANIALed),
            new FrameworkPropertyMetadata(double.NaN));

    /// <summary>
    /// Read only for LedState.Blink; SlowBlink and FastBlink use the fixed constants above.
    /// </summary>
    public static readonly DependencyProperty BlinkIntervalProperty =
        DependencyProperty.Register(nameof(BlinkInterval), typeof(int), typeof(BRAVANIALed),
            new FrameworkPropertyMetadata(500, OnBlinkIntervalChanged));

    public BRAVANIALed()
    {
        InitializeComponent();

        // The 500 ms matches the BlinkInterval default, but StartBlink sets the interval again
        // before every start.
        _blinkTimer = new System.Windows.Threading.DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(500)
        };
        _blinkTimer.Tick += OnBlinkTick;

        // ApplyState on Loaded applies the current state, including restarting a blink that
        // Unloaded stopped; the constructor does not call it, so the core is first painted at load
        // unless a property callback runs earlier.
        Loaded += (_, _) => ApplyState();
        Unloaded += (_, _) => _blinkTimer.Stop();

        UpdateLabelDock();
        UpdateShape();
    }

    public LedState State
    {
        get => (LedState)GetValue(StateProperty);
        set => SetValue(StateProperty, value);
    }

    public LedShape LedShape
    {
        get => (LedShape)GetValue(LedShapeProperty);
        set => SetValue(LedShapeProperty, value);
    }

    public System.Windows.Media.Brush OnColor
    {
        get => (System.Windows.Media.Brush)GetValue(OnColorProperty);
        set => SetValue(OnColorProperty, value);
    }

    public System.Windows.Media.Brush OffColor
    {
        get => (System.Windows.Media.Brush)GetValue(OffColorProperty);
        set => SetValue(OffColorProperty, value);
    }

    public string Label
    {
        get => (string)GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    public Dock LabelPosition
    {
        get => (Dock)GetValue(LabelPositionProperty);
        set => SetValue(LabelPositionProperty, value);
    }

    public double LedWidth
    {
        get => (double)GetValue(LedWidthProperty);
        set => SetValue(LedWidthProperty, value);
    }

    public double LedHeight
    {
        get => (double)GetValue(LedHeightProperty);
        set => SetValue(LedHeightProperty, value);
    }

    public int BlinkInterval
    {
        get => (int)GetValue(BlinkIntervalProperty);
        set => SetValue(BlinkIntervalProperty, value);
    }

    private static void OnStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var led = (BRAVANIALed)d;
        led.ApplyState();
    }

    private static void OnShapeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((BRAVANIALed)d).UpdateShape();
    }

    private static void OnVisualChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((BRAVANIALed)d).ApplyState();
    }

    private static void OnLabelPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((BRAVANIALed)d).UpdateLabelDock();
    }

    private static void OnBlinkIntervalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var led = (BRAVANIALed)d;
        // Only the Blink state reads BlinkInterval, so a change made in any other state takes
        // effect later, when StartBlink(BlinkInterval) runs.
        if (led.State == LedState.Blink)
            led._blinkTimer.Interval = TimeSpan.FromMilliseconds(led.BlinkInterval);
    }

    private void ApplyState()
    {
        switch (State)
        {
            // The ?. guards let ApplyState be reached before the constructor has assigned
            // _blinkTimer.
            case LedState.Off:
                _blinkTimer?.Stop();
                ApplyLit(false);
                break;
            case LedState.On:
                _blinkTimer?.Stop();
                ApplyLit(true);
                break;
            case LedState.Blink:
                StartBlink(BlinkInterval);
                break;
            case LedState.SlowBlink:
                StartBlink(SLOW_BLINK_INTERVAL_MS);
                break;
            case LedState.FastBlink:
                StartBlink(FAST_BLINK_INTERVAL_MS);
                break;
            // Any other LedState value leaves the timer and the current visuals unchanged.
            default:
                break;
        }
    }

    private void StartBlink(int intervalMs)
    {
        // Lighting the LED at once means a blink starts visibly on instead of waiting one
        // interval.
        _blinkOn = true;
        ApplyLit(true);
        if (_blinkTimer is not null)
        {
            _blinkTimer.Interval = TimeSpan.FromMilliseconds(intervalMs);
            _blinkTimer.Start();
        }
    }

    private void OnBlinkTick(object? sender, EventArgs e)
    {
        _blinkOn = !_blinkOn;
        ApplyLit(_blinkOn);
    }

    private void ApplyLit(bool lit)
    {
        // Both cores must exist; the highlight and glow parts are optional and are checked one by
        // one below.
        if (PART_CircleCore is null || PART_RectCore is null)
        {
            return;
        }

        var onColor = ExtractColor(OnColor);
        var offColor = ExtractColor(OffColor);

        // When OffColor comes from the metadata default, the unlit core uses a dimmed OnColor, so
        // a custom on color also tints the off look; any set value, including one from a style,
        // uses OffColor instead. Example: on color (50,205,50) gives gray =
        // (50*0.299+205*0.587+50*0.114)*0.55 ≈ 77, and moving 75% toward it yields (70,109,70).
        var offIsDefault = DependencyPropertyHelper.GetValueSource(this, OffColorProperty).BaseValueSource == BaseValueSource.Default;
        var coreBrush = BuildCoreBrush(lit ? onColor : offIsDefault ? DesaturateTowardGray(onColor, 0.75) : offColor, lit);

        PART_CircleCore.Fill = coreBrush;
        PART_RectCore.Fill = coreBrush;

        if (PART_CircleHighlight is not null)
        {
            PART_CircleHighlight.Opacity = lit ? 0.85 : 0.25;
        }

        if (PART_RectHighlight is not null)
        {
            PART_RectHighlight.Opacity = lit ? 0.85 : 0.25;
        }

        // The glow is always filled with OnColor; when unlit, opacity 0 hides it and its blur is
        // removed.
        if (PART_CircleGlow is not null)
        {
            PART_CircleGlow.Fill = new SolidColorBrush(onColor) { Opacity = 1.0 };
            PART_CircleGlow.Effect = lit ? new BlurEffect { Radius = 9 } : null;
            PART_CircleGlow.Opacity = lit ? 0.55 : 0.0;
        }

        if (PART_RectGlow is not null)
        {
            PART_RectGlow.Fill = new SolidColorBrush(onColor) { Opacity = 1.0 };
            PART_RectGlow.Effect = lit ? new BlurEffect { Radius = 9 } : null;
            PART_RectGlow.Opacity = lit ? 0.55 : 0.0;
        }

        // One DropShadowEffect, tinted with OnColor and centred by ShadowDepth 0, is assigned to
        // both cores; null removes it when unlit.
        var dropShadow = lit
            ? new DropShadowEffect
            {
                Color = onColor,
                BlurRadius = 14,
                ShadowDepth = 0,
                Opacity = 0.9
            }
            : null;

        PART_CircleCore.Effect = dropShadow;
        PART_RectCore.Effect = dropShadow;
    }

    /// <summary>
    /// Three stops run from a lighter highlight to a darker rim, and a GradientOrigin up and left
    /// of Center puts the bright spot off-centre. Unlit cores get a weaker highlight and a darker
    /// middle and rim: a channel of 200 gives 241, 200 and 90 when lit, and 208, 170 and 70 when
    /// unlit.
    /// </summary>
    private static RadialGradientBrush BuildCoreBrush(Color baseColor, bool lit)
    {
        var hi = lit ? Lighten(baseColor, 0.75) : Lighten(baseColor, 0.15);
        var mid = lit ? baseColor : Darken(baseColor, 0.15);
        var lo = lit ? Darken(baseColor, 0.55) : Darken(baseColor, 0.65);

        var brush = new RadialGradientBrush
        {
            Center = new Point(0.5, 0.5),
            RadiusX = 0.55,
            RadiusY = 0.55,
            GradientOrigin = new Point(0.35, 0.32)
        };

        brush.GradientStops.Add(new GradientStop(hi, 0.0));
        brush.GradientStops.Add(new GradientStop(mid, 0.55));
        brush.GradientStops.Add(new GradientStop(lo, 1.0));

        return brush;
    }

    private void UpdateShape()
    {
        // Only Circular shows the circle parts; every other LedShape value shows the rectangle
        // parts.
        bool circle = LedShape == LedShape.Circular;
        if (PART_Circle is not null)
        {
            PART_Circle.Visibility = circle ? Visibility.Visible : Visibility.Collapsed;
        }

        if (PART_Rect is not null)
        {
            PART_Rect.Visibility = circle ? Visibility.Collapsed : Visibility.Visible;
        }
    }

    private void UpdateLabelDock()
    {
        // After the dock side is set, the label is moved to the first child, so that if PART_Root
        // is a DockPanel it is docked before the other children and takes its edge first.
        DockPanel.SetDock(PART_Label, LabelPosition);
        if (PART_Root is not null && PART_Root.Children.Contains(PART_Label))
        {
            PART_Root.Children.Remove(PART_Label);
            PART_Root.Children.Insert(0, PART_Label);
        }
    }

    private static Brush GetThemeBrush(string resourceKey, Brush fallback)
    {
        return Application.Current?.TryFindResource(resourceKey) as Brush ?? fallback;
    }

    private static Color ExtractColor(Brush brush)
    {
        // Solid brushes give their color directly. Gradients give the stop at index Count / 2,
        // which is stop 1 for both three stops and two stops. Other brushes and empty gradients
        // fall back to Gray.
        if (brush is SolidColorBrush sc)
        {
            return sc.Color;
        }
        if (brush is GradientBrush gb && gb.GradientStops.Count > 0)
        {
            return gb.GradientStops[gb.GradientStops.Count / 2].Color;
        }
        return Colors.Gray;
    }

    private static Color Lighten(Color c, double amount)
    {
        // Clamping the amount keeps every channel within 0–255 before the byte cast; each channel
        // moves that fraction toward 255, so 100 at 0.5 becomes 178 (177.5 rounded to even).
        amount = Math.Max(0, Math.Min(1, amount));
        return Color.FromArgb(
            c.A,
            (byte)Math.Round(c.R + (255 - c.R) * amount),
            (byte)Math.Round(c.G + (255 - c.G) * amount),
            (byte)Math.Round(c.B + (255 - c.B) * amount));
    }

    private static Color Darken(Color c, double amount)
    {
        // Scales each channel by 1 - amount and keeps alpha, so 200 at 0.55 becomes 90.
        amount = Math.Max(0, Math.Min(1, amount));
        return Color.FromArgb(
            c.A,
            (byte)Math.Round(c.R * (1 - amount)),
            (byte)Math.Round(c.G * (1 - amount)),
            (byte)Math.Round(c.B * (1 - amount)));
    }

    private static Color DesaturateTowardGray(Color c, double amount)
    {
        amount = Math.Max(0, Math.Min(1, amount));
        // The target is the luma-weighted gray scaled by 0.55, so it is darker than the color's
        // own gray; the cast truncates, and the value cannot overflow because it is at most about
        // 140.
        byte gray = (byte)((c.R * 0.299 + c.G * 0.587 + c.B * 0.114) * 0.55);
        return Color.FromArgb(
            c.A,
            (byte)Math.Round(c.R + (gray - c.R) * amount),
            (byte)Math.Round(c.G + (gray - c.G) * amount),
            (byte)Math.Round(c.B + (gray - c.B) * amount));
    }
}
