/*
 * Defines the enumerations shared by guide scripts: how widely a target is scoped, where a callout
 * is placed, what the user must do at a step, how risky the step is, and the states of recording
 * and playback sessions.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BRAVANIA.Controls.Wpf.Guides;

public enum GuideTargetScope
{
    Global,
    Host,
    Plugin,
    Page
}

public enum GuidePlacement
{
    Auto,
    Top,
    Bottom,
    Left,
    Right
}

public enum GuideActionType
{
    HighlightOnly,
    NextButton,
    ClickTarget,
    Input,
    Select,
    Navigate,
    WaitState,
    Confirm
}

public enum GuideRecordingState
{
    Idle,
    Recording,
    Completed,
    Cancelled
}

public enum GuideRiskLevel
{
    Normal,
    Confirm,
    Dangerous
}

public enum GuideRunState
{
    Idle,
    LoadingGuide,
    ResolvingTarget,
    ShowingStep,
    WaitingUserAction,
    VerifyingResult,
    Completed,
    Cancelled,
    Failed
}
