/*
 * Provides a list of guide scripts from a single source.
 */
namespace BRAVANIA.Controls.Wpf.Guides;

public interface IGuideSource
{
    IReadOnlyList<GuideScript> GetGuides();
}
