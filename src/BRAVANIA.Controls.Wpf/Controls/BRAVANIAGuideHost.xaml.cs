/*
 * Draws a guide overlay: it dims the host area except for a rounded hole around the current step's
 * target element, places a tip card next to that hole, and sends button presses and target clicks
 * back to the guide service. Bind attaches the service and target root and subscribes to session
 * changes, root mouse-ups and root layout updates. Each session snapshot goes through
 * UpdateFromSnapshot, which sets the texts and buttons and then calls RefreshVisualState to find
 * the target rectangle, cut the mask and move the card. Unloaded saves the current binding and
 * unbinds, and Loaded restores it. _snapshot and _currentTarget hold the shared state between
 * these paths.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BRAVANIA.Controls.Wpf.Guides;
using BRAVANIA.Controls.Wpf.Localization;

namespace BRAVANIA.Controls.Wpf.Controls;

public partial class BRAVANIAGuideHost : UserControl
{
    /// <summary>
    /// TargetPadding is the margin added around the target for both the mask hole and the highlight
    /// border, and TipGap is the space between the target rectangle and the tip card.
    /// </summary>
    private const double TargetPadding = 10d;
    private const double TipGap = 14d;

    private readonly GuideTargetLocator _locator = new();
    private IGuideService? _service;
    private IGuideRecorderService? _recorderService;
    private FrameworkElement? _targetRoot;
    private FrameworkElement? _currentTarget;
    private GuideSessionSnapshot? _snapshot;
    /// <summary>
    /// Holds the binding captured at Unloaded so that the next Loaded can call Bind again. Each
    /// Loaded clears it.
    /// </summary>
    private (IGuideService Service, FrameworkElement TargetRoot, IGuideRecorderService? RecorderService)? _unloadedBinding;

    public BRAVANIAGuideHost()
    {
        InitializeComponent();
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
        // The mask geometry and the card clamping both use ActualWidth and ActualHeight, so a
        // resize must redraw them.
        SizeChanged += (_, _) => RefreshVisualState();
    }

    public void Bind(IGuideService service, FrameworkElement targetRoot, IGuideRecorderService? recorderService = null)
    {
        // Unbinding first means a second Bind does not leave handlers subscribed on the previous
        // service or root.
        Unbind();
        _service = service;
        _targetRoot = targetRoot;
        _recorderService = recorderService;

        _service.AttachRoot(targetRoot);
        _service.SessionChanged += OnSessionChanged;
        _recorderService?.AttachRoot(targetRoot);
        // Passing true for handledEventsToo lets clicks on controls that mark the mouse-up as
        // handled still reach the guide.
        targetRoot.AddHandler(UIElement.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(OnTargetRootPreviewMouseLeftButtonUp), true);
        targetRoot.LayoutUpdated += OnTargetRootLayoutUpdated;

        // Applies the service's current snapshot right away instead of waiting for the next
        // SessionChanged.
        UpdateFromSnapshot(_service.Current);
    }

    private void Unbind()
    {
        if (_service != null)
        {
            _service.SessionChanged -= OnSessionChanged;
        }

        if (_targetRoot != null)
        {
            // A new delegate instance still removes the handler, because delegates compare equal
            // by target and method.
            _targetRoot.RemoveHandler(UIElement.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(OnTargetRootPreviewMouseLeftButtonUp));
            _targetRoot.LayoutUpdated -= OnTargetRootLayoutUpdated;
        }

        _service = null;
        _targetRoot = null;
        _recorderService = null;
        _currentTarget = null;
        _snapshot = null;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // A Bind made while the control was unloaded has already set _service, so that newer
        // binding takes precedence over the saved one.
        if (_service == null && _unloadedBinding is { } binding)
        {
            Bind(binding.Service, binding.TargetRoot, binding.RecorderService);
        }

        _unloadedBinding = null;
        RefreshVisualState(bringIntoView: true);
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // The tuple must be captured before Unbind, because Unbind clears these fields.
        _unloadedBinding = _service != null && _targetRoot != null ? (_service, _targetRoot, _recorderService) : null;
        Unbind();
    }

    private void OnSessionChanged(object? sender, GuideSessionChangedEventArgs e)
    {
        // SessionChanged may be raised off the UI thread. The snapshot is captured in the closure
        // and applied later on the dispatcher.
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.BeginInvoke(new Action(() => UpdateFromSnapshot(e.Snapshot)));
            return;
        }

        UpdateFromSnapshot(e.Snapshot);
    }

    private void OnTargetRootLayoutUpdated(object? sender, EventArgs e)
    {
        // LayoutUpdated fires often. bringIntoView is false so these refreshes never scroll, and a
        // collapsed overlay skips the work.
        if (Visibility == Visibility.Visible)
        {
            RefreshVisualState(bringIntoView: false);
        }
    }

    private void OnTargetRootPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // Only ClickTarget steps react to clicks. Clicks during other steps pass through
        // untouched.
        var step = _snapshot?.Step;
        if (_service == null ||
            step == null ||
            step.ActionType != GuideActionType.ClickTarget)
        {
            return;
        }

        if (e.OriginalSource is not DependencyObject original)
        {
            return;
        }

        // Walks up from the clicked visual to the nearest element that carries a guide target, so
        // a click on a child of the target still counts.
        var element = _locator.FindNearestTarget(original);
        var target = _locator.ReadTarget(element);
        if (target == null)
        {
            return;
        }

        _service.NotifyTargetAction(target.Key, GuideActionType.ClickTarget);
    }

    private void UpdateFromSnapshot(GuideSessionSnapshot snapshot)
    {
        _snapshot = snapshot;
        // When the overlay is collapsed, OnTargetRootLayoutUpdated does no refresh work until a
        // session becomes active again.
        Visibility = snapshot.IsActive ? Visibility.Visible : Visibility.Collapsed;

        if (!snapshot.IsActive)
        {
            _currentTarget = null;
            return;
        }

        ApplyText(snapshot);
        RefreshVisualState(bringIntoView: true);
    }

    private void ApplyText(GuideSessionSnapshot snapshot)
    {
        var step = snapshot.Step;
        // A failed run disables Previous and Next and hides Skip and Confirm, leaving Cancel as
        // the way out.
        var failed = snapshot.State == GuideRunState.Failed;
        var title = step == null
            ? Loc.T("Controls.Guide.Title", "操作引导")
            : ResolveText(step.TitleKey, step.Title, Loc.T("Controls.Guide.StepTitle", "操作提示"));
        var description = step == null
            ? snapshot.Message ?? string.Empty
            : ResolveText(step.DescriptionKey, step.Description, string.Empty);

        StepTitleText.Text = title;
        StepDescriptionText.Text = description;
        StepMessageText.Text = snapshot.Message ?? string.Empty;
        StepMessageText.Visibility = string.IsNullOrWhiteSpace(snapshot.Message) ? Visibility.Collapsed : Visibility.Visible;
        // With the default format, StepIndex 2 and StepCount 5 give "3/5". A zero count or a
        // negative index leaves the progress text blank.
        StepProgressText.Text = snapshot.StepCount > 0 && snapshot.StepIndex >= 0
            ? string.Format(Loc.T("Controls.Guide.ProgressFormat", "{0}/{1}"), snapshot.StepIndex + 1, snapshot.StepCount)
            : string.Empty;

        PreviousButton.IsEnabled = snapshot.StepIndex > 0 && !failed;
        SkipButton.Visibility = step?.CanSkip == true && !failed ? Visibility.Visible : Visibility.Collapsed;
        NextButton.IsEnabled = !failed;

        // Confirm replaces Next when either flag asks for confirmation. In a failed run both
        // buttons are then collapsed.
        var requiresConfirmation = step?.RequiresConfirmation == true || step?.ActionType == GuideActionType.Confirm;
        ConfirmButton.Visibility = requiresConfirmation && !failed
            ? Visibility.Visible
            : Visibility.Collapsed;
        NextButton.Visibility = requiresConfirmation
            ? Visibility.Collapsed
            : Visibility.Visible;
        // The last step relabels Next as done, but the button still calls CompleteCurrentStep like
        // on any other step.
        NextButton.Content = snapshot.StepIndex == snapshot.StepCount - 1
            ? Loc.T("Controls.Guide.Done", "完成")
            : Loc.T("Controls.Guide.Next", "下一步");

        ApplyRiskBadge(step);
    }

    private void ApplyRiskBadge(GuideStep? step)
    {
        // Normal risk hides the badge, Dangerous gets its own label, and any other level gets the
        // confirm label.
        if (step == null || step.RiskLevel == GuideRiskLevel.Normal)
        {
            RiskBadge.Visibility = Visibility.Collapsed;
            return;
        }

        RiskBadge.Visibility = Visibility.Visible;
        RiskText.Text = step.RiskLevel == GuideRiskLevel.Dangerous
            ? Loc.T("Controls.Guide.RiskDanger", "危险步骤")
            : Loc.T("Controls.Guide.RiskConfirm", "需确认");
    }

    private void RefreshVisualState(bool bringIntoView = true)
    {
        // Target coordinates need a loaded, laid-out host, and an inactive session has nothing to
        // draw.
        if (!IsLoaded || _snapshot?.IsActive != true)
        {
            return;
        }

        var targetRect = ResolveTargetRect(bringIntoView);
        RenderMask(targetRect);
        PositionTipCard(targetRect);
    }

    private Rect ResolveTargetRect(bool bringIntoView)
    {
        var step = _snapshot?.Step;
        // Returning Rect.Empty makes RenderMask cover the whole host and PositionTipCard center
        // the card.
        if (_targetRoot == null || step == null || string.IsNullOrWhiteSpace(step.TargetKey))
        {
            _currentTarget = null;
            return Rect.Empty;
        }

        var target = _locator.FindTarget(_targetRoot, step.TargetKey);
        if (target == null)
        {
            _currentTarget = null;
            return Rect.Empty;
        }

        // The view scrolls only when the target changes. A background-priority refresh then
        // re-measures after the scroll has been laid out, and because _currentTarget is set by
        // then, it does not scroll again.
        if (bringIntoView && !ReferenceEquals(_currentTarget, target))
        {
            _locator.BringIntoView(target);
            Dispatcher.BeginInvoke(new Action(() => RefreshVisualState(bringIntoView: false)), System.Windows.Threading.DispatcherPriority.Background);
        }

        _currentTarget = target;
        return GetRectRelativeToHost(target);
    }

    private Rect GetRectRelativeToHost(FrameworkElement target)
    {
        // A host or target with no size yet (not laid out or collapsed) cannot be measured, so it
        // yields no hole.
        if (ActualWidth <= 0d ||
            ActualHeight <= 0d ||
            target.ActualWidth <= 0d ||
            target.ActualHeight <= 0d)
        {
            return Rect.Empty;
        }

        try
        {
            // Both corners go through screen coordinates into host space. PointToScreen throws
            // InvalidOperationException when the visual is not connected to a presentation source,
            // and that case is caught below.
            var topLeft = PointFromScreen(target.PointToScreen(new Point(0, 0)));
            var bottomRight = PointFromScreen(target.PointToScreen(new Point(target.ActualWidth, target.ActualHeight)));
            var rect = new Rect(topLeft, bottomRight);
            // The result is clipped to the host. A target lying fully outside the host gives zero
            // width or height and is treated as absent.
            rect.Intersect(new Rect(0, 0, ActualWidth, ActualHeight));
            return rect.Width > 0d && rect.Height > 0d ? rect : Rect.Empty;
        }
        catch (InvalidOperationException)
        {
            return Rect.Empty;
        }
    }

    private void RenderMask(Rect targetRect)
    {
        var fullRect = new RectangleGeometry(new Rect(0, 0, Math.Max(0, ActualWidth), Math.Max(0, ActualHeight)));
        if (targetRect.IsEmpty)
        {
            MaskPath.Data = fullRect;
            HighlightBorder.Visibility = Visibility.Collapsed;
            return;
        }

        // For example, target (100,50,80,30) inflates by 10 to (90,40,100,50). That rectangle,
        // with corner radius 8, is excluded from the full rectangle to form the hole.
        var inflated = InflateAndClamp(targetRect, TargetPadding);
        var holeRect = new RectangleGeometry(inflated, 8, 8);

        MaskPath.Data = new CombinedGeometry(GeometryCombineMode.Exclude, fullRect, holeRect);
        HighlightBorder.Visibility = Visibility.Visible;
        HighlightBorder.Width = inflated.Width;
        HighlightBorder.Height = inflated.Height;
        Canvas.SetLeft(HighlightBorder, inflated.Left);
        Canvas.SetTop(HighlightBorder, inflated.Top);
    }

    private Rect InflateAndClamp(Rect rect, double padding)
    {
        var inflated = rect;
        inflated.Inflate(padding, padding);
        // Clipping keeps the hole and the highlight border inside the host even when the padding
        // crosses an edge.
        inflated.Intersect(new Rect(0, 0, ActualWidth, ActualHeight));
        return inflated;
    }

    private void PositionTipCard(Rect targetRect)
    {
        // Forces a measure so ActualWidth and ActualHeight reflect the newly set text. The card's
        // Width and a height of 180 serve as fallbacks before the first measure.
        TipCard.UpdateLayout();
        var cardWidth = TipCard.ActualWidth > 0 ? TipCard.ActualWidth : TipCard.Width;
        var cardHeight = TipCard.ActualHeight > 0 ? TipCard.ActualHeight : 180;
        var host = new Rect(0, 0, ActualWidth, ActualHeight);

        Point point;
        if (targetRect.IsEmpty)
        {
            point = new Point((host.Width - cardWidth) / 2, (host.Height - cardHeight) / 2);
        }
        else
        {
            point = ChooseTipPoint(targetRect, cardWidth, cardHeight, _snapshot?.Step?.Placement ?? GuidePlacement.Auto);
        }

        // Keeps a 12-pixel margin on each side. For a 400-wide host and a 320-wide card, Left
        // lands in [12, 68]. Math.Max keeps the upper bound at least 12, so a card wider than the
        // host is pinned at 12.
        Canvas.SetLeft(TipCard, Clamp(point.X, 12, Math.Max(12, host.Width - cardWidth - 12)));
        Canvas.SetTop(TipCard, Clamp(point.Y, 12, Math.Max(12, host.Height - cardHeight - 12)));
    }

    private Point ChooseTipPoint(Rect targetRect, double cardWidth, double cardHeight, GuidePlacement placement)
    {
        // An explicit placement is used even when it runs off-screen, and the clamping in
        // PositionTipCard then pulls it back.
        var resolvedPlacement = placement == GuidePlacement.Auto
            ? ResolveAutoPlacement(targetRect, cardWidth, cardHeight)
            : placement;

        // Top and Bottom align the card's left edge with the target, and Left and Right align its
        // top edge. Bottom and any unlisted value use the default arm.
        return resolvedPlacement switch
        {
            GuidePlacement.Top => new Point(targetRect.Left, targetRect.Top - cardHeight - TipGap),
            GuidePlacement.Left => new Point(targetRect.Left - cardWidth - TipGap, targetRect.Top),
            GuidePlacement.Right => new Point(targetRect.Right + TipGap, targetRect.Top),
            _ => new Point(targetRect.Left, targetRect.Bottom + TipGap)
        };
    }

    private GuidePlacement ResolveAutoPlacement(Rect targetRect, double cardWidth, double cardHeight)
    {
        // Sides are tried in the order Bottom, Top, Right, with Left as the unchecked fallback.
        // With host height 600, target bottom 500 and card height 180, 500+14+180 = 694 exceeds
        // 600, so Top is tried next.
        if (targetRect.Bottom + TipGap + cardHeight <= ActualHeight)
        {
            return GuidePlacement.Bottom;
        }

        if (targetRect.Top - TipGap - cardHeight >= 0)
        {
            return GuidePlacement.Top;
        }

        if (targetRect.Right + TipGap + cardWidth <= ActualWidth)
        {
            return GuidePlacement.Right;
        }

        return GuidePlacement.Left;
    }

    private void PreviousButton_OnClick(object sender, RoutedEventArgs e)
    {
        _service?.MovePrevious();
    }

    private void SkipButton_OnClick(object sender, RoutedEventArgs e)
    {
        _service?.SkipCurrentStep();
    }

    private void CancelButton_OnClick(object sender, RoutedEventArgs e)
    {
        _service?.Cancel();
    }

    private void ConfirmButton_OnClick(object sender, RoutedEventArgs e)
    {
        _service?.CompleteCurrentStep();
    }

    private void NextButton_OnClick(object sender, RoutedEventArgs e)
    {
        _service?.CompleteCurrentStep();
    }

    /// <summary>
    /// A key wins and is looked up with the direct text, or the fallback, as its default. Without a
    /// key, "Save" as direct text returns "Save", and blank direct text returns the fallback.
    /// </summary>
    private static string ResolveText(string key, string directText, string fallback)
    {
        if (!string.IsNullOrWhiteSpace(key))
        {
            return Loc.T(key, string.IsNullOrWhiteSpace(directText) ? fallback : directText);
        }

        if (!string.IsNullOrWhiteSpace(directText))
        {
            return directText;
        }

        return fallback;
    }

    private static double Clamp(double value, double min, double max)
    {
        // If min exceeded max this would return max. PositionTipCard avoids that case by raising
        // max to at least min.
        return Math.Min(Math.Max(value, min), max);
    }
}
