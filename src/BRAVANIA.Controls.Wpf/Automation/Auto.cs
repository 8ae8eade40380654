/*
 * Copies a string attached property onto the UI Automation identifier, so markup can tag elements
 * for UI tests with one short attribute.
 */
using System.Windows;
using System.Windows.Automation;

namespace BRAVANIA.Controls.Wpf.Automation;

/// <summary>
/// 自動化測試識別碼 attached property。
///
/// 用法：
///
/// <code>
/// &lt;Button auto:Auto.Id="Main.AddButton" Content="新增" /&gt;
/// </code>
///
/// 套用後：
/// - <c>AutomationProperties.AutomationId</c> 被設為同值，
///   UIA 可以透過 AutomationId 查到此控制項
///
/// 設 null 或空字串即清除。
/// </summary>
public static class Auto
{
    public static readonly DependencyProperty IdProperty =
        DependencyProperty.RegisterAttached(
            "Id",
            typeof(string),
            typeof(Auto),
            new PropertyMetadata(default(string), OnIdChanged));

    public static void SetId(DependencyObject element, string value) =>
        element.SetValue(IdProperty, value);

    public static string GetId(DependencyObject element) =>
        (string)element.GetValue(IdProperty);

    /// <summary>
    /// Copying runs one way only: an AutomationId set directly on the element is not read back into
    /// Id, and a later Id change overwrites it.
    /// </summary>
    private static void OnIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var newValue = e.NewValue as string;
        if (!string.IsNullOrEmpty(newValue))
        {
            AutomationProperties.SetAutomationId(d, newValue);
        }
        else
        {
            // ClearValue removes the local AutomationId instead of storing an empty string, so a
            // style or default value takes effect again.
            d.ClearValue(AutomationProperties.AutomationIdProperty);
        }
    }
}
