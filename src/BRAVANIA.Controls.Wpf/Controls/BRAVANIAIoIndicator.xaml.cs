/*
 * Shows one boolean input as a filled indicator: Value picks between OnColor and OffColor, and
 * UpdateIndicatorColor writes that choice straight to PART_Indicator.Fill. Value, OnColor and
 * OffColor share the OnVisualChanged callback, so changing any of them repaints. ShowLabel
 * switches PART_Label between Visible and Collapsed. The default brushes come from application
 * theme resources when they exist, with fixed fallbacks otherwise.
 */
using System.Windows;
using System.Windows.Controls;

namespace BRAVANIA.Controls.Wpf.Controls;

/// <summary>
/// 원형 디지털 입력 표시 컨트롤입니다.
/// </summary>
public partial class BRAVANIAIoIndicator : UserControl
{
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(nameof(Value), typeof(bool), typeof(BRAVANIAIoIndicator),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, OnVisualChanged));

    /// <summary>
    /// The default brush is looked up once, when the type's static fields are initialised, and that
    /// one instance is the default for every indicator; with no Application or no matching key,
    /// LimeGreen is used.
    /// </summary>
    public static readonly DependencyProperty OnColorProperty =
        DependencyProperty.Register(nameof(OnColor), typeof(System.Windows.Media.Brush), typeof(BRAVANIAIoIndicator),
            new FrameworkPropertyMetadata(GetThemeBrush("Brush.State.Success", System.Windows.Media.Brushes.LimeGreen),
                FrameworkPropertyMetadataOptions.AffectsRender, OnVisualChanged));

    public static readonly DependencyProperty OffColorProperty =
        DependencyProperty.Register(nameof(OffColor), typeof(System.Windows.Media.Brush), typeof(BRAVANIAIoIndicator),
            new FrameworkPropertyMetadata(GetThemeBrush("Brush.Text.Disabled", System.Windows.Media.Brushes.Gray),
                FrameworkPropertyMetadataOptions.AffectsRender, OnVisualChanged));

    public static readonly DependencyProperty LabelProperty =
        DependencyProperty.Register(nameof(Label), typeof(string), typeof(BRAVANIAIoIndicator),
            new FrameworkPropertyMetadata(string.Empty));

    /// <summary>
    /// OnShowLabelChanged runs only when the value changes, so the default true is not pushed to
    /// PART_Label through this callback.
    /// </summary>
    public static readonly DependencyProperty ShowLabelProperty =
        DependencyProperty.Register(nameof(ShowLabel), typeof(bool), typeof(BRAVANIAIoIndicator),
            new FrameworkPropertyMetadata(true, OnShowLabelChanged));

    public static readonly DependencyProperty IndicatorSizeProperty =
        DependencyProperty.Register(nameof(IndicatorSize), typeof(double), typeof(BRAVANIAIoIndicator),
            new FrameworkPropertyMetadata(16.0));

    public BRAVANIAIoIndicator()
    {
        InitializeComponent();
        // Property callbacks do not run for default values, so the initial OffColor fill is
        // applied here, after InitializeComponent has assigned PART_Indicator.
        UpdateIndicatorColor();
    }

    public bool Value
    {
        get => (bool)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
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

    public bool ShowLabel
    {
        get => (bool)GetValue(ShowLabelProperty);
        set => SetValue(ShowLabelProperty, value);
    }

    public double IndicatorSize
    {
        get => (double)GetValue(IndicatorSizeProperty);
        set => SetValue(IndicatorSizeProperty, value);
    }

    private static void OnVisualChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((BRAVANIAIoIndicator)d).UpdateIndicatorColor();
    }

    private static void OnShowLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((BRAVANIAIoIndicator)d).PART_Label.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
    }

    private void UpdateIndicatorColor()
    {
        // The check skips painting while the named part has not been assigned.
        if (PART_Indicator is not null)
        {
            PART_Indicator.Fill = Value ? OnColor : OffColor;
        }
    }

    private static System.Windows.Media.Brush GetThemeBrush(string resourceKey, System.Windows.Media.Brush fallback)
    {
        // Returns the fallback when there is no Application, when the key is not found, or when
        // the resource found is not a Brush.
        return Application.Current?.TryFindResource(resourceKey) as System.Windows.Media.Brush ?? fallback;
    }
}
