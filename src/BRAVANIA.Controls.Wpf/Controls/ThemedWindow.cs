/*
 * Provides a Window base that follows the shared theme and can act as a borderless dialog. It sets
 * crisp layout and text options, applies the theme on load and reapplies it whenever the color
 * mode changes. ApplyDialogStyle turns the window into a transparent, captionless dialog, and the
 * Loaded handler then adds click-to-drag within a top band. Because of that, ApplyDialogStyle must
 * run before the window loads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;

namespace BRAVANIA.Controls.Wpf
{
    public class ThemedWindow : Window
    {
        protected virtual ThemeStylePack DesignStylePack => ThemeStylePack.Industrial;
        protected virtual ThemeColorMode DesignColorMode => ThemeColorMode.Light;

        public ThemedWindow()
        {
            UseLayoutRounding = true;
            // Display formatting with ClearType favours sharp text, matching the pixel snapping
            // from UseLayoutRounding.
            TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);
            TextOptions.SetTextRenderingMode(this, TextRenderingMode.ClearType);
            ThemeManager.EnsureDesignTimeTheme(this, DesignColorMode, DesignStylePack);
            Loaded += OnLoaded;
            Closed += OnClosed;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ThemeManager.ApplyToElement(this);
            // Drag is wired here and not in ApplyDialogStyle, so it depends on the style values
            // present at load time.
            EnableDialogDragIfNeeded();
            ThemeManager.ColorModeChanged += OnColorModeChanged;
        }

        private void OnClosed(object? sender, EventArgs e)
        {
            // The subscription is removed on close and not on unload, so it lasts for the window's
            // whole lifetime.
            ThemeManager.ColorModeChanged -= OnColorModeChanged;
        }

        private void OnColorModeChanged(object? sender, ThemeColorMode colorMode)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => ThemeManager.ApplyToElement(this)));
                return;
            }

            ThemeManager.ApplyToElement(this);
        }

        /// <summary>
        /// 將視窗套用 BRAVANIA Dialog 風格（無邊框 + BRAVANIADialog Style）。
        /// </summary>
        public void ApplyDialogStyle(bool resizable = false)
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ResizeMode = resizable ? ResizeMode.CanResize : ResizeMode.NoResize;
            ShowInTaskbar = false;
            SetResourceReference(StyleProperty, "BRAVANIADialog");

            if (resizable)
                EnableDialogResizeChrome();
        }

        /// <summary>
        /// Installs chrome with no caption, so resizing comes from the 6-unit border while dragging
        /// stays with the custom handler. The flag stops the chrome from being installed twice.
        /// </summary>
        private void EnableDialogResizeChrome()
        {
            if (_dialogResizeEnabled)
                return;

            _dialogResizeEnabled = true;
            var chrome = new WindowChrome
            {
                CaptionHeight = 0,
                CornerRadius = new CornerRadius(0),
                GlassFrameThickness = new Thickness(0),
                ResizeBorderThickness = new Thickness(6),
                UseAeroCaptionButtons = false
            };
            WindowChrome.SetWindowChrome(this, chrome);
        }

        private void EnableDialogDragIfNeeded()
        {
            // Drag is only wired for borderless, transparent windows. The flag makes repeated
            // Loaded events add the handler only once.
            if (_dialogDragEnabled || WindowStyle != WindowStyle.None || !AllowsTransparency)
                return;

            _dialogDragEnabled = true;
            PreviewMouseLeftButtonDown += OnDialogPreviewMouseLeftButtonDown;
        }

        /// <summary>
        /// Starts a window drag only when the press lands on a non-interactive element within the
        /// band from 4 to 70 units below the top. For example, a press at y=30 on a text label
        /// drags the window, while a press at y=30 on a button, or at y=2, does not.
        /// </summary>
        private void OnDialogPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            if (IsInteractiveElement(e.OriginalSource as DependencyObject))
                return;

            Point position = e.GetPosition(this);
            if (position.Y < DialogDragTop || position.Y > DialogTitleBarBottom)
                return;

            // DragMove throws InvalidOperationException if the left button is no longer down, so
            // that case is ignored.
            try
            {
                DragMove();
                e.Handled = true;
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// Walks up from the clicked element and stops at the first control type that takes its own
        /// input, or at the window.
        /// </summary>
        private static bool IsInteractiveElement(DependencyObject? source)
        {
            DependencyObject? current = source;
            while (current is not null)
            {
                if (current is ButtonBase
                    or TextBoxBase
                    or Selector
                    or ScrollBar
                    or Slider
                    or DatePicker)
                {
                    return true;
                }

                if (current is Window)
                    return false;

                current = GetParent(current);
            }

            return false;
        }

        /// <summary>
        /// Logical parents are preferred so that content elements and popups connect back to their
        /// owners. VisualTreeHelper throws for objects that are not visuals, which ends the walk
        /// with null.
        /// </summary>
        private static DependencyObject? GetParent(DependencyObject source)
        {
            if (source is FrameworkElement fe && fe.Parent is not null)
                return fe.Parent;

            if (source is FrameworkContentElement fce && fce.Parent is not null)
                return fce.Parent;

            try
            {
                return VisualTreeHelper.GetParent(source);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        private bool _dialogDragEnabled;
        private bool _dialogResizeEnabled;
        private const double DialogDragTop = 4;
        private const double DialogTitleBarBottom = 70;
    }
}
