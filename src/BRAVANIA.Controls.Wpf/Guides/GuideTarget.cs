/*
 * Guide target data that GuideTargetLocator.ReadTarget reads from an element's attached
 * properties; new instances default to page scope with recording allowed.
 */
namespace BRAVANIA.Controls.Wpf.Guides;

/// <summary>
/// 从控件附加属性读取的引导点位信息。
/// </summary>
public sealed class GuideTarget
{
    public string Key { get; set; } = string.Empty;

    public string DisplayNameKey { get; set; } = string.Empty;

    public GuideTargetScope Scope { get; set; } = GuideTargetScope.Page;

    public GuideRiskLevel RiskLevel { get; set; }

    public bool AllowRecord { get; set; } = true;
}
