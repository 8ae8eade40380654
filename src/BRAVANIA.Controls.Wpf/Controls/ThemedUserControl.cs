/*
 * Provides a UserControl base that follows the shared theme. The constructor applies a design-time
 * theme chosen by two overridable properties. Loading applies the live theme and subscribes to
 * color-mode changes, and unloading unsubscribes. Because Loaded and Unloaded can each fire more
 * than once, the handler pairing keeps exactly one subscription while the control is in the tree.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BRAVANIA.Controls.Wpf
{
    public class ThemedUserControl : UserControl
    {
        protected virtual ThemeStylePack DesignStylePack => ThemeStylePack.Industrial;
        protected virtual ThemeColorMode DesignColorMode => ThemeColorMode.Light;

        public ThemedUserControl()
        {
            ThemeManager.EnsureDesignTimeTheme(this, DesignColorMode, DesignStylePack);
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ThemeManager.ApplyToElement(this);
            ThemeManager.ColorModeChanged += OnColorModeChanged;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing on unload keeps the static event from holding on to controls that have
            // left the tree.
            ThemeManager.ColorModeChanged -= OnColorModeChanged;
        }

        private void OnColorModeChanged(object? sender, ThemeColorMode colorMode)
        {
            // The event may be raised off the UI thread, so the theme reapply is marshalled to
            // this control's dispatcher.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => ThemeManager.ApplyToElement(this)));
                return;
            }

            ThemeManager.ApplyToElement(this);
        }
    }
}
