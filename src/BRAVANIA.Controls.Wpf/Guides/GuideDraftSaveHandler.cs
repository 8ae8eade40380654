/*
 * Declares a delegate that takes a GuideScript and a suggested file name, and returns a string.
 */
namespace BRAVANIA.Controls.Wpf.Guides;

public delegate string GuideDraftSaveHandler(GuideScript draft, string suggestedFileName);
