/*
 * Defines two attached properties that let XAML tag a button with an icon key and an icon size.
 * The class only stores these values through the standard Get/Set accessors. The key defaults to
 * null and the size defaults to 14.
 */
using System.Windows;

namespace BRAVANIA.Controls.Wpf
{
    /// <summary>
    /// 按鈕圖標附加屬性（實機視覺）：綁定到 IconCatalog geometry key。
    /// 使用：
    /// &lt;Button bravania:ButtonIcon.Key="Play" bravania:ButtonIcon.Size="12"/&gt;
    /// </summary>
    public static class ButtonIcon
    {
        /// <summary>
        /// Icon key for the button. It is registered with a null default, so an untagged button
        /// reports no key.
        /// </summary>
        public static readonly DependencyProperty KeyProperty =
            DependencyProperty.RegisterAttached(
                "Key", typeof(string), typeof(ButtonIcon),
                new FrameworkPropertyMetadata((string?)null));
        /// <summary>
        /// Icon size, with a default of 14.0 when it is not set in XAML.
        /// </summary>
        public static readonly DependencyProperty SizeProperty =
            DependencyProperty.RegisterAttached(
                "Size", typeof(double), typeof(ButtonIcon),
                new FrameworkPropertyMetadata(14.0));

        public static string? GetKey(DependencyObject obj) => (string?)obj.GetValue(KeyProperty);
        public static void SetKey(DependencyObject obj, string? value) => obj.SetValue(KeyProperty, value);

        public static double GetSize(DependencyObject obj) => (double)obj.GetValue(SizeProperty);
        public static void SetSize(DependencyObject obj, double value) => obj.SetValue(SizeProperty, value);
    }
}
