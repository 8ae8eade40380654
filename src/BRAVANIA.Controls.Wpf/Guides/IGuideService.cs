/*
 * Plays a guide script over an attached root element, with step navigation, completing or skipping
 * steps, cancellation, and reports of user actions on named targets.
 */
using System.Windows;

namespace BRAVANIA.Controls.Wpf.Guides;

public interface IGuideService
{
    GuideSessionSnapshot Current { get; }
    event EventHandler<GuideSessionChangedEventArgs>? SessionChanged;
    void AttachRoot(FrameworkElement root);
    Task StartAsync(GuideScript script, CancellationToken cancellationToken = default);
    void MoveNext();
    void MovePrevious();
    void CompleteCurrentStep();
    void SkipCurrentStep();
    void Cancel();
    void NotifyTargetAction(string targetKey, GuideActionType actionType);
}
