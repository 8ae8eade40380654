/*
 * Checks guide recording. GuideRecorderService runs one recording session (Start, then Stop or
 * Cancel) and raises RecordingChanged on each status change. GuideRecordingCoordinator holds the
 * static rules for step ids, draft ids, duplicate steps and whether recording and playback may
 * start. A draft is built from the session's captured steps and exported as JSON.
 */
using BRAVANIA.Controls.Wpf.Guides;

namespace BRAVANIA.Controls.Wpf.Tests;

public class GuideRecordingTests
{
    /// <summary>
    /// Snapshots of the playback side: Idle means no guide is running, and Playing means a guide is
    /// waiting for the user.
    /// </summary>
    private static readonly GuideSessionSnapshot Idle = new() { State = GuideRunState.Idle };
    private static readonly GuideSessionSnapshot Playing = new() { State = GuideRunState.WaitingUserAction };

    [Fact]
    public void Recording_a_draft_from_captured_steps()
    {
        var recorder = new GuideRecorderService();
        var states = new List<GuideRecordingState>();
        recorder.RecordingChanged += (_, e) => states.Add(e.Session.Status);

        var session = recorder.Start("engineer", GuideTargetScope.Page, "Main");
        var target = new GuideTarget { Key = "Button.Apply", DisplayNameKey = "Main.Apply" };
        // The step number is the count plus one, so the first step is 1 and gets id "step-01". Its
        // TitleKey comes from the target's DisplayNameKey.
        session.CapturedSteps.Add(GuideRecordingCoordinator.CreateClickStep(session.CapturedSteps.Count + 1, target));
        recorder.Stop();
        // The draft takes the id built from the view, "Main.DraftGuide", and copies the captured
        // steps instead of sharing them. It can be read back from ExportDraftJson by the same
        // serializer.
        var draft = recorder.CreateDraftScript(GuideRecordingCoordinator.BuildDraftScriptId(session.ViewId), "Main.TourName");

        // Only two notifications are raised: Start raises Recording and Stop raises Completed, and
        // adding a step raises none.
        Assert.Equal([GuideRecordingState.Recording, GuideRecordingState.Completed], states);
        Assert.Equal("Main.DraftGuide", draft.Id);
        Assert.Equal("Main", draft.ViewId);
        Assert.Equal("0.1.0-draft", draft.Version);
        var step = Assert.Single(draft.Steps);
        Assert.NotSame(session.CapturedSteps[0], step);
        Assert.Equal(("step-01", "Button.Apply", "Main.Apply"), (step.Id, step.TargetKey, step.TitleKey));
        var exported = GuideScriptSerializer.FromJson(recorder.ExportDraftJson(draft.Id))!;
        Assert.Equal("Button.Apply", exported.Steps.Single().TargetKey);
    }

    [Fact]
    public void Cancel_marks_the_session_cancelled()
    {
        var recorder = new GuideRecorderService();
        // Every other Start argument has a default.
        recorder.Start(viewId: "Main");

        recorder.Cancel();

        Assert.Equal(GuideRecordingState.Cancelled, recorder.Current.Status);
        Assert.False(GuideRecordingCoordinator.IsRecordingActive(recorder.Current));
    }

    [Fact]
    public void Playback_and_recording_exclude_each_other()
    {
        var recording = new GuideRecordingSession { Status = GuideRecordingState.Recording };
        var stopped = new GuideRecordingSession { Status = GuideRecordingState.Completed };

        // Playback needs no active recording and an Idle player. Recording needs an Idle player, a
        // view id that is not blank or white space, and recording switched on.
        Assert.False(GuideRecordingCoordinator.CanStartPlayback(recording, Idle));
        Assert.False(GuideRecordingCoordinator.CanStartPlayback(stopped, Playing));
        Assert.True(GuideRecordingCoordinator.CanStartPlayback(stopped, Idle));
        Assert.False(GuideRecordingCoordinator.CanStartRecording(Playing, "Main", recordingEnabled: true));
        Assert.False(GuideRecordingCoordinator.CanStartRecording(Idle, " ", recordingEnabled: true));
        Assert.False(GuideRecordingCoordinator.CanStartRecording(Idle, "Main", recordingEnabled: false));
        Assert.True(GuideRecordingCoordinator.CanStartRecording(Idle, "Main", recordingEnabled: true));
    }

    [Fact]
    public void Draft_id_and_file_name_fall_back_for_a_blank_view()
    {
        // A blank view id falls back to "Guide", and the suggested file name is the draft id plus
        // ".json".
        Assert.Equal("Guide.DraftGuide", GuideRecordingCoordinator.BuildDraftScriptId(""));
        Assert.Equal("Main.DraftGuide.json", GuideRecordingCoordinator.BuildSuggestedFileName("Main"));
    }

    [Fact]
    public void Only_a_repeat_of_the_last_target_is_skipped()
    {
        var steps = new List<GuideStep> { new() { TargetKey = "A" }, new() { TargetKey = "B" } };

        // Only the last step's TargetKey counts: "B" repeats it and is skipped, while "A" appeared
        // earlier and is kept. An empty list skips nothing.
        Assert.True(GuideRecordingCoordinator.ShouldSkipDuplicateStep(steps, "B"));
        Assert.False(GuideRecordingCoordinator.ShouldSkipDuplicateStep(steps, "A"));
        Assert.False(GuideRecordingCoordinator.ShouldSkipDuplicateStep([], "A"));
    }

    [Fact]
    public void A_risky_target_makes_a_click_step_that_needs_confirmation()
    {
        // A Dangerous target sets RequiresConfirmation, and the step number is padded to two
        // digits, so 3 gives "step-03".
        var risky = GuideRecordingCoordinator.CreateClickStep(3, new GuideTarget { Key = "Button.Home", RiskLevel = GuideRiskLevel.Dangerous });
        var normal = GuideRecordingCoordinator.CreateClickStep(4, new GuideTarget { Key = "Button.Open" });

        Assert.Equal(("step-03", GuideActionType.ClickTarget, true), (risky.Id, risky.ActionType, risky.RequiresConfirmation));
        Assert.False(normal.RequiresConfirmation);
    }
}
