/*
 * Supplies guide scripts, either all of them or those for one view.
 */
namespace BRAVANIA.Controls.Wpf.Guides;

public interface IGuideCatalog
{
    IReadOnlyList<GuideScript> GetForView(string viewId);
    IReadOnlyList<GuideScript> All { get; }
}
