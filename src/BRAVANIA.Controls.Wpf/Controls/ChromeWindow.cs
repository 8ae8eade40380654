/*
 * Builds a borderless window that keeps native resizing, shadow and double-click behaviour through
 * WindowChrome. The constructor removes the system caption, installs the chrome and binds the four
 * SystemCommands so that template buttons can minimize, maximize, restore or close. Once the HWND
 * exists, a message hook rewrites WM_GETMINMAXINFO so that maximizing fills the monitor's work
 * area. Changes to TitleBarHeight are pushed into the installed chrome's caption height.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Shell;

namespace BRAVANIA.Controls.Wpf
{
    /// <summary>
    /// 自訂標題列視窗：移除系統 Caption 後使用 WindowChrome 保留原生縮放、陰影與雙擊行為。
    /// </summary>
    public class ChromeWindow : ThemedWindow
    {
        /// <summary>
        /// Flag passed to MonitorFromWindow so that it returns the nearest monitor when the window
        /// overlaps none.
        /// </summary>
        private const int MONITOR_DEFAULTTONEAREST = 2;
        private const int WM_GETMINMAXINFO = 0x0024;

        /// <summary>
        /// Caption height in device-independent units, defaulting to 34. The change callback keeps
        /// WindowChrome.CaptionHeight in step with this value.
        /// </summary>
        public static readonly DependencyProperty TitleBarHeightProperty =
            DependencyProperty.Register(
                nameof(TitleBarHeight),
                typeof(double),
                typeof(ChromeWindow),
                new PropertyMetadata(34.0, OnTitleBarHeightChanged));

        /// <summary>
        /// Shadow margin, defaulting to 10. It is exposed as a dependency property so that styles
        /// can bind to it.
        /// </summary>
        public static readonly DependencyProperty ShadowMarginSizeProperty =
            DependencyProperty.Register(
                nameof(ShadowMarginSize),
                typeof(double),
                typeof(ChromeWindow),
                new PropertyMetadata(10.0));

        /// <summary>
        /// Corner radius, defaulting to 8. The chrome's own radius stays at 0, so rounding is left
        /// to the template.
        /// </summary>
        public static readonly DependencyProperty WindowCornerRadiusProperty =
            DependencyProperty.Register(
                nameof(WindowCornerRadius),
                typeof(CornerRadius),
                typeof(ChromeWindow),
                new PropertyMetadata(new CornerRadius(8)));

        public double TitleBarHeight
        {
            get => (double)GetValue(TitleBarHeightProperty);
            set => SetValue(TitleBarHeightProperty, value);
        }

        public double ShadowMarginSize
        {
            get => (double)GetValue(ShadowMarginSizeProperty);
            set => SetValue(ShadowMarginSizeProperty, value);
        }

        public CornerRadius WindowCornerRadius
        {
            get => (CornerRadius)GetValue(WindowCornerRadiusProperty);
            set => SetValue(WindowCornerRadiusProperty, value);
        }

        public ChromeWindow()
        {
            // Removing the system style is what makes the custom title bar the only caption.
            WindowStyle = WindowStyle.None;

            // CaptionHeight is read here before any XAML setter runs, so it starts at the default
            // 34. Later changes arrive through OnTitleBarHeightChanged. A GlassFrameThickness of
            // -1 extends the frame over the whole window, which keeps the native shadow. The
            // 6-unit resize border keeps edge dragging.
            var chrome = new WindowChrome
            {
                CaptionHeight = TitleBarHeight,
                CornerRadius = new CornerRadius(0),   // 外層 Border 已自行提供圓角
                GlassFrameThickness = new Thickness(-1),
                ResizeBorderThickness = new Thickness(6),
                UseAeroCaptionButtons = false
            };
            WindowChrome.SetWindowChrome(this, chrome);

            // These bindings make the standard window commands work from buttons in the template,
            // because no system caption buttons remain.
            CommandBindings.Add(new System.Windows.Input.CommandBinding(
                SystemCommands.MinimizeWindowCommand, (_, _) => SystemCommands.MinimizeWindow(this)));
            CommandBindings.Add(new System.Windows.Input.CommandBinding(
                SystemCommands.MaximizeWindowCommand, (_, _) => SystemCommands.MaximizeWindow(this)));
            CommandBindings.Add(new System.Windows.Input.CommandBinding(
                SystemCommands.RestoreWindowCommand, (_, _) => SystemCommands.RestoreWindow(this)));
            CommandBindings.Add(new System.Windows.Input.CommandBinding(
                SystemCommands.CloseWindowCommand, (_, _) => SystemCommands.CloseWindow(this)));

            // Both handlers are attached in the constructor. SourceInitialized is the first point
            // at which the window handle exists.
            StateChanged += OnWindowStateChanged;
            SourceInitialized += OnSourceInitialized;
        }

        private static void OnTitleBarHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ChromeWindow w)
            {
                // The chrome may be absent if a style or caller replaced or cleared it, so the
                // null check avoids a crash in that case.
                var chrome = WindowChrome.GetWindowChrome(w);
                if (chrome is not null)
                    chrome.CaptionHeight = (double)e.NewValue;
            }
        }

        private void OnWindowStateChanged(object? sender, EventArgs e)
        {
            // 最大化時由 WndProc 的 WM_GETMINMAXINFO 正確處理工作區
        }

        private void OnSourceInitialized(object? sender, EventArgs e)
        {
            // The HWND is available only from SourceInitialized onward, which is why the hook is
            // added here and not in the constructor.
            var handle = new WindowInteropHelper(this).Handle;
            var source = HwndSource.FromHwnd(handle);
            source?.AddHook(WndProc);
        }

        /// <summary>
        /// Only WM_GETMINMAXINFO is marked handled. Every other message falls through to default
        /// processing, and the return value is zero either way.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_GETMINMAXINFO)
            {
                WmGetMinMaxInfo(hwnd, lParam);
                handled = true;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Rewrites the maximize geometry so that a captionless window maximizes to the work area
        /// and does not cover the taskbar. ptMaxPosition is relative to the monitor's origin. For
        /// example, with a monitor at (0,0,1920,1080) and a bottom taskbar giving a work area of
        /// (0,0,1920,1040), the result is a position of (0,0) and a size of 1920×1040. If the
        /// monitor lookup fails, the structure is written back unchanged.
        /// </summary>
        private void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            var mmi = Marshal.PtrToStructure<MINMAXINFO>(lParam);

            IntPtr monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
            if (monitor != IntPtr.Zero)
            {
                // GetMonitorInfo requires cbSize to be set to the structure size before the call.
                var info = new MONITORINFO { cbSize = Marshal.SizeOf<MONITORINFO>() };
                if (GetMonitorInfo(monitor, ref info))
                {
                    RECT work = info.rcWork;
                    RECT screen = info.rcMonitor;
                    mmi.ptMaxPosition.X = Math.Abs(work.Left - screen.Left);
                    mmi.ptMaxPosition.Y = Math.Abs(work.Top - screen.Top);
                    mmi.ptMaxSize.X = Math.Abs(work.Right - work.Left);
                    mmi.ptMaxSize.Y = Math.Abs(work.Bottom - work.Top);
                }
            }

            // The modified copy must be copied back into the unmanaged buffer, or Windows never
            // sees the new values.
            Marshal.StructureToPtr(mmi, lParam, true);
        }

        #region Win32 Interop

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT { public int X; public int Y; }
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT { public int Left; public int Top; public int Right; public int Bottom; }
        /// <summary>
        /// Field order must match the native MINMAXINFO layout exactly, because it is marshalled by
        /// sequence.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMaxTrackSize;
            public POINT ptMinTrackSize;
        }
        /// <summary>
        /// rcMonitor is the full monitor bounds. rcWork excludes the taskbar and docked bars.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MONITORINFO
        {
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public int dwFlags;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, int dwFlags);
        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);

        #endregion
    }
}
