/*
 * Holds the stateless rules shared by the recorder and the guide player. They decide whether
 * recording or playback may start, build draft script ids and file names, detect a click that
 * repeats the last step, and turn a clicked target into a step.
 */
using System;
using System.Collections.Generic;

namespace BRAVANIA.Controls.Wpf.Guides;

/// <summary>
/// 引导录制的纯状态规则。坐标录制不能和引导播放同时激活，避免两个状态机互相争用。
/// </summary>
public static class GuideRecordingCoordinator
{
    public static bool IsRecordingActive(GuideRecordingSession session)
    {
        return session.Status is GuideRecordingState.Recording;
    }

    public static bool CanStartPlayback(GuideRecordingSession session, GuideSessionSnapshot playback)
    {
        // A null session counts as not recording. An active playback, including one in Failed,
        // still makes this false.
        return session?.Status is not GuideRecordingState.Recording && !playback.IsActive;
    }

    public static bool CanStartRecording(GuideSessionSnapshot playback, string viewId, bool recordingEnabled)
    {
        // Recording needs the feature switched on, a view id that is not blank, and no active
        // playback; a Failed playback must be cancelled first.
        return recordingEnabled
               && !string.IsNullOrWhiteSpace(viewId)
               && !playback.IsActive;
    }

    public static string BuildDraftScriptId(string viewId)
    {
        if (string.IsNullOrWhiteSpace(viewId))
        {
            return "Guide.DraftGuide";
        }

        // "Main" gives "Main.DraftGuide", which BuildSuggestedFileName turns into
        // "Main.DraftGuide.json"; a blank id gives "Guide.DraftGuide".
        return $"{viewId}.DraftGuide";
    }

    public static string BuildSuggestedFileName(string viewId)
    {
        return $"{BuildDraftScriptId(viewId)}.json";
    }

    public static bool ShouldSkipDuplicateStep(IReadOnlyList<GuideStep> capturedSteps, string targetKey)
    {
        // An empty list or a blank key never counts as a duplicate.
        if (capturedSteps.Count == 0 || string.IsNullOrWhiteSpace(targetKey))
        {
            return false;
        }

        return string.Equals(capturedSteps[capturedSteps.Count - 1].TargetKey, targetKey, StringComparison.Ordinal);
    }

    public static GuideStep CreateClickStep(int stepIndex, GuideTarget target)
    {
        // Ids are padded to two digits, so 3 gives "step-03", 12 gives "step-12" and 120 gives
        // "step-120". Any risk level other than Normal makes the step require confirmation, and a
        // blank display key becomes empty.
        return new GuideStep
        {
            Id = $"step-{stepIndex:D2}",
            TargetKey = target.Key,
            ActionType = GuideActionType.ClickTarget,
            TitleKey = string.IsNullOrWhiteSpace(target.DisplayNameKey) ? string.Empty : target.DisplayNameKey,
            DescriptionKey = string.Empty,
            Placement = GuidePlacement.Auto,
            CanSkip = true,
            RequiresConfirmation = target.RiskLevel != GuideRiskLevel.Normal,
            RiskLevel = target.RiskLevel
        };
    }
}
