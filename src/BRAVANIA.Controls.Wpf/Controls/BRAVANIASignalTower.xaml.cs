/*
 * Shows a signal tower of four lamps (red, yellow, green and blue) whose lit state and visibility
 * are dependency properties of the control. Changing any state or visibility property runs a
 * static callback that pushes all four values onto the named lamp parts. The Loaded handler pushes
 * them once more, so defaults and values set before the parts existed still reach the lamps.
 * Orientation, lamp size and state text have no callback here, and this code does nothing when
 * they change.
 */
using System.Windows;
using System.Windows.Controls;
using BRAVANIA.Controls.Wpf.Localization;
using ToastLevel = BRAVANIA.Core.Abstractions.ToastLevel;

namespace BRAVANIA.Controls.Wpf.Controls
{
    /// <summary>
    /// 设备三色灯控件 — 垂直 / 水平排列
    /// </summary>
    public partial class BRAVANIASignalTower : UserControl
    {
        public BRAVANIASignalTower()
        {
            // This must run first, because it creates the PART_ lamp fields that ApplyStates and
            // ApplyVisibility write to; before it they are null.
            this.InitializeComponent();
            // Property callbacks fire only when a value changes, so the defaults (Off, true) never
            // reach the lamps through them, and values set before the parts existed were skipped.
            // Applying everything on Loaded covers both cases, and repeating it on a later Loaded
            // is harmless because it only reassigns the same values.
            this.Loaded += (_, __) => { this.ApplyStates(); this.ApplyVisibility(); }; 
        }

        // ── LedState 依赖属性 ──────────────────────────────────────────

        public LedState RedState
        {
            get => (LedState)this.GetValue(RedStateProperty);
            set => this.SetValue(RedStateProperty, value);
        }

        public LedState YellowState
        {
            get => (LedState)this.GetValue(YellowStateProperty);
            set => this.SetValue(YellowStateProperty, value);
        }

        public LedState GreenState
        {
            get => (LedState)this.GetValue(GreenStateProperty);
            set => this.SetValue(GreenStateProperty, value);
        }

        public LedState BlueState
        {
            get => (LedState)this.GetValue(BlueStateProperty);
            set => this.SetValue(BlueStateProperty, value);
        }

        // ── 可见性依赖属性 ─────────────────────────────────────────────

        public bool RedVisible
        {
            get => (bool)this.GetValue(RedVisibleProperty);
            set => this.SetValue(RedVisibleProperty, value);
        }

        public bool YellowVisible
        {
            get => (bool)this.GetValue(YellowVisibleProperty);
            set => this.SetValue(YellowVisibleProperty, value);
        }

        public bool GreenVisible
        {
            get => (bool)this.GetValue(GreenVisibleProperty);
            set => this.SetValue(GreenVisibleProperty, value);
        }

        public bool BlueVisible
        {
            get => (bool)this.GetValue(BlueVisibleProperty);
            set => this.SetValue(BlueVisibleProperty, value);
        }

        public Orientation Orientation
        {
            get => (Orientation)this.GetValue(OrientationProperty);
            set => this.SetValue(OrientationProperty, value);
        }

        /// <summary>
        /// 设备状态文本（默认离线），由数据绑定注入
        /// </summary>
        public string DeviceStateText
        {
            get => (string)this.GetValue(DeviceStateTextProperty);
            set => this.SetValue(DeviceStateTextProperty, value);
        }

        public double LedSize
        {
            get => (double)this.GetValue(LedSizeProperty);
            set => this.SetValue(LedSizeProperty, value);
        }

        /// <summary>
        /// All four state properties default to Off and share OnLedStateChanged. Changing any one
        /// lamp therefore re-applies all four, which is cheap and keeps the lamps consistent with
        /// the properties.
        /// </summary>
        public static readonly DependencyProperty RedStateProperty =
            DependencyProperty.Register(nameof(RedState), typeof(LedState),
                typeof(BRAVANIASignalTower),
                new FrameworkPropertyMetadata(LedState.Off, OnLedStateChanged));
        public static readonly DependencyProperty YellowStateProperty =
            DependencyProperty.Register(nameof(YellowState), typeof(LedState),
                typeof(BRAVANIASignalTower),
                new FrameworkPropertyMetadata(LedState.Off, OnLedStateChanged));
        public static readonly DependencyProperty GreenStateProperty =
            DependencyProperty.Register(nameof(GreenState), typeof(LedState),
                typeof(BRAVANIASignalTower),
                new FrameworkPropertyMetadata(LedState.Off, OnLedStateChanged));
        public static readonly DependencyProperty BlueStateProperty =
            DependencyProperty.Register(nameof(BlueState), typeof(LedState),
                typeof(BRAVANIASignalTower),
                new FrameworkPropertyMetadata(LedState.Off, OnLedStateChanged));

        /// <summary>
        /// The visibility properties default to true, so every lamp shows unless switched off. They
        /// share OnVisibilityChanged in the same way the state properties share their callback.
        /// </summary>
        public static readonly DependencyProperty RedVisibleProperty =
            DependencyProperty.Register(nameof(RedVisible), typeof(bool),
                typeof(BRAVANIASignalTower),
                new FrameworkPropertyMetadata(true, OnVisibilityChanged));
        public static readonly DependencyProperty YellowVisibleProperty =
            DependencyProperty.Register(nameof(YellowVisible), typeof(bool),
                typeof(BRAVANIASignalTower),
                new FrameworkPropertyMetadata(true, OnVisibilityChanged));
        public static readonly DependencyProperty GreenVisibleProperty =
            DependencyProperty.Register(nameof(GreenVisible), typeof(bool),
                typeof(BRAVANIASignalTower),
                new FrameworkPropertyMetadata(true, OnVisibilityChanged));
        public static readonly DependencyProperty BlueVisibleProperty =
            DependencyProperty.Register(nameof(BlueVisible), typeof(bool),
                typeof(BRAVANIASignalTower),
                new FrameworkPropertyMetadata(true, OnVisibilityChanged));

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register(nameof(Orientation), typeof(Orientation),
                typeof(BRAVANIASignalTower),
                new FrameworkPropertyMetadata(Orientation.Horizontal));
        /// <summary>
        /// This default comes from a call evaluated once, when the class's static fields
        /// initialize. Every instance starts with that same string until a binding or setter
        /// replaces it.
        /// </summary>
        public static readonly DependencyProperty DeviceStateTextProperty =
            DependencyProperty.Register(nameof(DeviceStateText), typeof(string),
                typeof(BRAVANIASignalTower),
                new FrameworkPropertyMetadata(Loc.T("Controls.SignalTowerStateOffline", "离线")));
        /// <summary>
        /// The default size is 20.0. As with Orientation, no callback is registered, so nothing in
        /// this code runs when it changes.
        /// </summary>
        public static readonly DependencyProperty LedSizeProperty =
            DependencyProperty.Register(nameof(LedSize), typeof(double),
                typeof(BRAVANIASignalTower),
                new FrameworkPropertyMetadata(20.0));

        /// <summary>
        /// The cast cannot fail here, because these callbacks are registered only on properties
        /// owned by this control type.
        /// </summary>
        private static void OnLedStateChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
            => ((BRAVANIASignalTower)d).ApplyStates();

        private static void OnVisibilityChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
            => ((BRAVANIASignalTower)d).ApplyVisibility();

        private void ApplyStates()
        {
            // Each guard skips a lamp whose part is still null, for example when a value is set
            // before the parts exist. The Loaded handler later applies the value instead.
            if (this.PART_Red != null) this.PART_Red.State = this.RedState;
            if (this.PART_Yellow != null) this.PART_Yellow.State = this.YellowState;
            if (this.PART_Green != null) this.PART_Green.State = this.GreenState;
            if (this.PART_Blue != null) this.PART_Blue.State = this.BlueState;
        }

        private void ApplyVisibility()
        {
            // Collapsed rather than Hidden removes the lamp from layout, so the remaining lamps
            // close up instead of leaving a gap.
            if (this.PART_Red != null) this.PART_Red.Visibility = this.RedVisible ? Visibility.Visible : Visibility.Collapsed;
            if (this.PART_Yellow != null) this.PART_Yellow.Visibility = this.YellowVisible ? Visibility.Visible : Visibility.Collapsed;
            if (this.PART_Green != null) this.PART_Green.Visibility = this.GreenVisible ? Visibility.Visible : Visibility.Collapsed;
            if (this.PART_Blue != null) this.PART_Blue.Visibility = this.BlueVisible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
