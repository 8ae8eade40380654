/*
 * Shows one axis's position and velocity as text. Changes to Position and Velocity run static
 * callbacks that format the new value into the PART_Position and PART_Velocity text elements.
 * AxisIndex, AxisName and Status are stored as dependency properties without callbacks. The
 * constructor writes the zero readings once, because WPF raises no change callback for a
 * property's default value.
 */
using System.Windows;
using System.Windows.Controls;
using BRAVANIA.Controls.Wpf.Localization;
using System.Globalization;
using BRAVANIA.Motion.Enums;

namespace BRAVANIA.Controls.Wpf.Controls;

public partial class BRAVANIAAxisStatusPanel : UserControl
{
    public static readonly DependencyProperty AxisIndexProperty =
        DependencyProperty.Register(nameof(AxisIndex), typeof(int), typeof(BRAVANIAAxisStatusPanel),
            new FrameworkPropertyMetadata(0));

    /// <summary>
    /// The default name is looked up once, when the static field is initialized, so every panel
    /// shares that text and later culture changes do not alter it.
    /// </summary>
    public static readonly DependencyProperty AxisNameProperty =
        DependencyProperty.Register(nameof(AxisName), typeof(string), typeof(BRAVANIAAxisStatusPanel),
            new FrameworkPropertyMetadata(Loc.T("Controls.AxisNameDefault", "Axis")));

    /// <summary>
    /// AffectsRender asks for a re-render on each change; the displayed text itself is set through
    /// OnPositionChanged.
    /// </summary>
    public static readonly DependencyProperty PositionProperty =
        DependencyProperty.Register(nameof(Position), typeof(double), typeof(BRAVANIAAxisStatusPanel),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, OnPositionChanged));

    public static readonly DependencyProperty VelocityProperty =
        DependencyProperty.Register(nameof(Velocity), typeof(double), typeof(BRAVANIAAxisStatusPanel),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, OnVelocityChanged));

    public static readonly DependencyProperty StatusProperty =
        DependencyProperty.Register(nameof(Status), typeof(MotionStatus), typeof(BRAVANIAAxisStatusPanel),
            new FrameworkPropertyMetadata(MotionStatus.None, FrameworkPropertyMetadataOptions.AffectsRender));

    public BRAVANIAAxisStatusPanel()
    {
        InitializeComponent();
        // Fills the text elements with 0.000 and 0.0, which the change callbacks would not do
        // while the values stay at their default.
        UpdatePosition(0.0);
        UpdateVelocity(0.0);
    }

    public int AxisIndex
    {
        get => (int)GetValue(AxisIndexProperty);
        set => SetValue(AxisIndexProperty, value);
    }

    public string AxisName
    {
        get => (string)GetValue(AxisNameProperty);
        set => SetValue(AxisNameProperty, value);
    }

    public double Position
    {
        get => (double)GetValue(PositionProperty);
        set => SetValue(PositionProperty, value);
    }

    public double Velocity
    {
        get => (double)GetValue(VelocityProperty);
        set => SetValue(VelocityProperty, value);
    }

    public MotionStatus Status
    {
        get => (MotionStatus)GetValue(StatusProperty);
        set => SetValue(StatusProperty, value);
    }

    private static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((BRAVANIAAxisStatusPanel)d).UpdatePosition((double)e.NewValue);
    }

    private static void OnVelocityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((BRAVANIAAxisStatusPanel)d).UpdateVelocity((double)e.NewValue);
    }

    private void UpdatePosition(double value)
    {
        if (PART_Position is not null)
        {
            // F3 with the invariant culture always gives three decimals and a dot separator, e.g.
            // 12.34567 becomes "12.346" and -0.5 becomes "-0.500".
            PART_Position.Text = value.ToString("F3", CultureInfo.InvariantCulture);
        }
    }

    private void UpdateVelocity(double value)
    {
        if (PART_Velocity is not null)
        {
            // Velocity keeps one decimal, e.g. 12.34 becomes "12.3".
            PART_Velocity.Text = value.ToString("F1", CultureInfo.InvariantCulture);
        }
    }
}
