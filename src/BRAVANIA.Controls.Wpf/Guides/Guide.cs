using System.Windows;

namespace BRAVANIA.Controls.Wpf.Guides;

/// <summary>
/// 在 XAML 中声明一个可被引导定位的控件 Key。<br/>
/// 引导系统通过该 Key 定位控件。<br/>
/// 用法：<c>&lt;Button guide:Guide.TargetKey="Button.Cal.Apply" .../&gt;</c>。
/// </summary>
public static class Guide
{
    /// <summary>
    /// 引导目标标识。<br/>
    /// 默认值为空串。
    /// </summary>
    public static readonly DependencyProperty TargetKeyProperty = DependencyProperty.RegisterAttached(
        "TargetKey",
        typeof(string),
        typeof(Guide),
        new PropertyMetadata(string.Empty));

    /// <summary>
    /// 读取 <see cref="TargetKeyProperty"/> 附加属性。
    /// </summary>
    public static string GetTargetKey(DependencyObject element) => (string)element.GetValue(TargetKeyProperty);

    /// <summary>
    /// 写入 <see cref="TargetKeyProperty"/> 附加属性。
    /// </summary>
    public static void SetTargetKey(DependencyObject element, string value) => element.SetValue(TargetKeyProperty, value);

    /// <summary>
    /// 目标显示名称键（i18n）。<br/>
    /// 默认值为空串。
    /// </summary>
    public static readonly DependencyProperty DisplayNameKeyProperty = DependencyProperty.RegisterAttached(
        "DisplayNameKey",
        typeof(string),
        typeof(Guide),
        new PropertyMetadata(string.Empty));

    /// <summary>
    /// 读取 <see cref="DisplayNameKeyProperty"/> 附加属性。
    /// </summary>
    public static string GetDisplayNameKey(DependencyObject element) => (string)element.GetValue(DisplayNameKeyProperty);

    /// <summary>
    /// 写入 <see cref="DisplayNameKeyProperty"/> 附加属性。
    /// </summary>
    public static void SetDisplayNameKey(DependencyObject element, string value) => element.SetValue(DisplayNameKeyProperty, value);

    /// <summary>
    /// 引导目标作用域。<br/>
    /// 默认 <see cref="GuideTargetScope.Page"/>；沿可视树继承。
    /// </summary>
    public static readonly DependencyProperty ScopeProperty = DependencyProperty.RegisterAttached(
        "Scope",
        typeof(GuideTargetScope),
        typeof(Guide),
        new FrameworkPropertyMetadata(GuideTargetScope.Page,
            FrameworkPropertyMetadataOptions.Inherits));

    /// <summary>
    /// 读取 <see cref="ScopeProperty"/> 附加属性。
    /// </summary>
    public static GuideTargetScope GetScope(DependencyObject element) => (GuideTargetScope)element.GetValue(ScopeProperty);

    /// <summary>
    /// 写入 <see cref="ScopeProperty"/> 附加属性。
    /// </summary>
    public static void SetScope(DependencyObject element, GuideTargetScope value) => element.SetValue(ScopeProperty, value);

    /// <summary>
    /// 引导目标风险等级。<br/>
    /// 默认 <see cref="GuideRiskLevel.Normal"/>；沿可视树继承。
    /// </summary>
    public static readonly DependencyProperty RiskLevelProperty = DependencyProperty.RegisterAttached(
        "RiskLevel",
        typeof(GuideRiskLevel),
        typeof(Guide),
        new FrameworkPropertyMetadata(GuideRiskLevel.Normal,
            FrameworkPropertyMetadataOptions.Inherits));

    /// <summary>
    /// 读取 <see cref="RiskLevelProperty"/> 附加属性。
    /// </summary>
    public static GuideRiskLevel GetRiskLevel(DependencyObject element) => (GuideRiskLevel)element.GetValue(RiskLevelProperty);

    /// <summary>
    /// 写入 <see cref="RiskLevelProperty"/> 附加属性。
    /// </summary>
    public static void SetRiskLevel(DependencyObject element, GuideRiskLevel value) => element.SetValue(RiskLevelProperty, value);

    /// <summary>
    /// 是否允许记录该目标的引导执行。<br/>
    /// 默认 <c>true</c>；沿可视树继承。
    /// </summary>
    public static readonly DependencyProperty AllowRecordProperty = DependencyProperty.RegisterAttached(
        "AllowRecord",
        typeof(bool),
        typeof(Guide),
        new FrameworkPropertyMetadata(true,
            FrameworkPropertyMetadataOptions.Inherits));

    /// <summary>
    /// 读取 <see cref="AllowRecordProperty"/> 附加属性。
    /// </summary>
    public static bool GetAllowRecord(DependencyObject element) => (bool)element.GetValue(AllowRecordProperty);

    /// <summary>
    /// 写入 <see cref="AllowRecordProperty"/> 附加属性。
    /// </summary>
    public static void SetAllowRecord(DependencyObject element, bool value) => element.SetValue(AllowRecordProperty, value);
}
