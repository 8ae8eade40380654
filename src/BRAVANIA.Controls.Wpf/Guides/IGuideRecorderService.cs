/*
 * Records a guide session under an attached root element, where Start, Stop and Cancel change the
 * session state, and turns the recording into a draft script or its JSON text.
 */
using System.Windows;

namespace BRAVANIA.Controls.Wpf.Guides;

public interface IGuideRecorderService
{
    GuideRecordingSession Current { get; }
    event EventHandler<GuideRecordingChangedEventArgs>? RecordingChanged;
    void AttachRoot(FrameworkElement root);
    GuideRecordingSession Start(string startedBy = "", GuideTargetScope scope = GuideTargetScope.Page, string viewId = "");
    GuideRecordingSession Stop();
    void Cancel();
    GuideScript CreateDraftScript(string scriptId, string nameKey = "");
    string ExportDraftJson(string scriptId, string nameKey = "");
}
