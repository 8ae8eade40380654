/*
 * Hosts content below, above or beside a clickable header, and opens or closes it by sizing
 * PART_ContentBorder between 0 and ExpandedSize while rotating the PART_ArrowRotation arrow.
 * Clicking the header flips IsExpanded. Changes to IsExpanded or ExpandedSize animate over 200 ms,
 * while a change of ExpandDirection re-docks the header and snaps size and arrow without
 * animation. Property changes made before the control is loaded are ignored, and the Loaded
 * handler applies the direction and current state at once, so the first layout shows no animation.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using BRAVANIA.Controls.Wpf.Localization;

namespace BRAVANIA.Controls.Wpf.Controls;

public partial class BRAVANIACollapsiblePanel : UserControl
{
    private static readonly Duration AnimationDuration = new(TimeSpan.FromMilliseconds(200));

    public static readonly DependencyProperty IsExpandedProperty =
        DependencyProperty.Register(nameof(IsExpanded), typeof(bool), typeof(BRAVANIACollapsiblePanel),
            new FrameworkPropertyMetadata(true, OnIsExpandedChanged));

    public static readonly DependencyProperty ExpandDirectionProperty =
        DependencyProperty.Register(nameof(ExpandDirection), typeof(ExpandDirection), typeof(BRAVANIACollapsiblePanel),
            new FrameworkPropertyMetadata(ExpandDirection.Down, OnExpandDirectionChanged));

    /// <summary>
    /// Shares OnIsExpandedChanged with IsExpanded, so changing the size of an open panel animates
    /// the content to the new size, and on a closed panel it animates back to 0.
    /// </summary>
    public static readonly DependencyProperty ExpandedSizeProperty =
        DependencyProperty.Register(nameof(ExpandedSize), typeof(double), typeof(BRAVANIACollapsiblePanel),
            new FrameworkPropertyMetadata(200.0, OnIsExpandedChanged));

    public static readonly DependencyProperty HeaderSizeProperty =
        DependencyProperty.Register(nameof(HeaderSize), typeof(double), typeof(BRAVANIACollapsiblePanel),
            new FrameworkPropertyMetadata(28.0));

    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(nameof(Title), typeof(string), typeof(BRAVANIACollapsiblePanel),
            new FrameworkPropertyMetadata(string.Empty));

    public static readonly DependencyProperty HeaderBackgroundProperty =
        DependencyProperty.Register(nameof(HeaderBackground), typeof(Brush), typeof(BRAVANIACollapsiblePanel));

    public static readonly DependencyProperty PanelContentProperty =
        DependencyProperty.Register(nameof(PanelContent), typeof(object), typeof(BRAVANIACollapsiblePanel));

    public BRAVANIACollapsiblePanel()
    {
        InitializeComponent();

        // Runs on each Loaded event and brings header dock, arrow and size in line with the
        // current properties without animation, covering any changes skipped while unloaded.
        Loaded += (_, _) =>
        {
            ApplyExpandDirection();
            ApplyExpandState(false);
        };
    }

    public bool IsExpanded
    {
        get => (bool)GetValue(IsExpandedProperty);
        set => SetValue(IsExpandedProperty, value);
    }

    public ExpandDirection ExpandDirection
    {
        get => (ExpandDirection)GetValue(ExpandDirectionProperty);
        set => SetValue(ExpandDirectionProperty, value);
    }

    public double ExpandedSize
    {
        get => (double)GetValue(ExpandedSizeProperty);
        set => SetValue(ExpandedSizeProperty, value);
    }

    public double HeaderSize
    {
        get => (double)GetValue(HeaderSizeProperty);
        set => SetValue(HeaderSizeProperty, value);
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public Brush HeaderBackground
    {
        get => (Brush)GetValue(HeaderBackgroundProperty);
        set => SetValue(HeaderBackgroundProperty, value);
    }

    public object PanelContent
    {
        get => GetValue(PanelContentProperty);
        set => SetValue(PanelContentProperty, value);
    }

    private static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var panel = (BRAVANIACollapsiblePanel)d;
        // Changes before load are left to the Loaded handler, which applies the final state
        // without animation.
        if (panel.IsLoaded)
        {
            panel.ApplyExpandState(animate: true);
        }
    }

    private static void OnExpandDirectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var panel = (BRAVANIACollapsiblePanel)d;
        if (panel.IsLoaded)
        {
            panel.ApplyExpandDirection();
            // Snaps rather than animates because the size may move from Height to Width, and the
            // other axis has to be reset to automatic sizing.
            panel.ApplyExpandState(animate: false);
        }
    }

    private void OnHeaderClick(object sender, MouseButtonEventArgs e)
    {
        IsExpanded = !IsExpanded;
    }

    private void ApplyExpandDirection()
    {
        // The header docks on the side opposite the expansion, e.g. Up puts it at the bottom so
        // the content opens above it; Down and any other value dock it at the top.
        var dock = ExpandDirection switch
        {
            ExpandDirection.Up => Dock.Bottom,
            ExpandDirection.Right => Dock.Left,
            ExpandDirection.Left => Dock.Right,
            _ => Dock.Top
        };

        DockPanel.SetDock(PART_Header, dock);

        var expandedAngle = GetExpandedArrowAngle();
        // A collapsed arrow sits 90 degrees short of its expanded angle.
        PART_ArrowRotation.Angle = IsExpanded ? expandedAngle : expandedAngle - 90;
    }

    private void ApplyExpandState(bool animate)
    {
        var isVertical = ExpandDirection is ExpandDirection.Down or ExpandDirection.Up;
        var targetSize = IsExpanded ? ExpandedSize : 0.0;

        var expandedAngle = GetExpandedArrowAngle();
        var collapsedAngle = expandedAngle - 90;
        var targetAngle = IsExpanded ? expandedAngle : collapsedAngle;

        // Each DoubleAnimation sets only a target, so it starts from the current animated or local
        // value and holds the end value afterwards.
        if (animate)
        {
            var easing = new QuadraticEase { EasingMode = EasingMode.EaseInOut };

            if (isVertical)
            {
                var heightAnimation = new DoubleAnimation(targetSize, AnimationDuration)
                {
                    EasingFunction = easing
                };
                PART_ContentBorder.BeginAnimation(FrameworkElement.HeightProperty, heightAnimation);
            }
            else
            {
                var widthAnimation = new DoubleAnimation(targetSize, AnimationDuration)
                {
                    EasingFunction = easing
                };
                PART_ContentBorder.BeginAnimation(FrameworkElement.WidthProperty, widthAnimation);
            }

            // For Down, collapsing turns the arrow from 0 to -90 degrees with the same 200 ms and
            // easing as the content.
            var angleAnimation = new DoubleAnimation(targetAngle, AnimationDuration)
            {
                EasingFunction = easing
            };
            PART_ArrowRotation.BeginAnimation(RotateTransform.AngleProperty, angleAnimation);
        }
        else
        {
            if (isVertical)
            {
                // An animation holds its value above the local one, so each animation is removed
                // before the local size is set; the unused axis goes to NaN, meaning automatic
                // size.
                PART_ContentBorder.BeginAnimation(FrameworkElement.WidthProperty, null);
                PART_ContentBorder.Width = double.NaN;
                PART_ContentBorder.BeginAnimation(FrameworkElement.HeightProperty, null);
                PART_ContentBorder.Height = targetSize;
            }
            else
            {
                PART_ContentBorder.BeginAnimation(FrameworkElement.HeightProperty, null);
                PART_ContentBorder.Height = double.NaN;
                PART_ContentBorder.BeginAnimation(FrameworkElement.WidthProperty, null);
                PART_ContentBorder.Width = targetSize;
            }

            // The arrow animation is removed for the same reason, or the held angle would hide the
            // new one.
            PART_ArrowRotation.BeginAnimation(RotateTransform.AngleProperty, null);
            PART_ArrowRotation.Angle = targetAngle;
        }
    }

    /// <summary>
    /// Expanded arrow angles in degrees: Down and any other value 0, Up 180, Left 90, Right -90;
    /// both callers subtract 90 for the collapsed angle.
    /// </summary>
    private double GetExpandedArrowAngle() => ExpandDirection switch
    {
        ExpandDirection.Up => 180,
        ExpandDirection.Left => 90,
        ExpandDirection.Right => -90,
        _ => 0
    };
}
