/*
 * Records guide steps by watching left-button clicks on an attached root element while a recording
 * session is active. Each click is traced up the tree to the nearest element that has a guide
 * target key and allows recording. GuideRecordingCoordinator turns it into a click step, which is
 * appended to the current session. Every state change and every skipped click is announced through
 * RecordingChanged. CreateDraftScript and ExportDraftJson turn the captured steps into a draft
 * GuideScript, and AttachRoot must run before any click can be captured.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace BRAVANIA.Controls.Wpf.Guides;

/// <summary>
/// 引导坐标录制会话。
/// </summary>
public sealed class GuideRecordingSession
{
    /// <summary>
    /// The "N" format gives 32 hex digits without hyphens.
    /// </summary>
    public string SessionId { get; set; } = Guid.NewGuid().ToString("N");

    public string StartedBy { get; set; } = string.Empty;

    public string ViewId { get; set; } = string.Empty;

    public DateTimeOffset StartedAt { get; set; } = DateTimeOffset.Now;

    public GuideTargetScope Scope { get; set; } = GuideTargetScope.Page;

    public GuideRecordingState Status { get; set; }

    public List<GuideStep> CapturedSteps { get; set; } = [];
}

/// <summary>
/// 引导录制状态变化。
/// </summary>
public sealed class GuideRecordingChangedEventArgs : EventArgs
{
    /// <summary>
    /// Message is null for plain status changes and holds feedback text for clicks that were
    /// recorded or skipped.
    /// </summary>
    public GuideRecordingChangedEventArgs(GuideRecordingSession session, string? message = null)
    {
        Session = session;
        Message = message;
    }

    public GuideRecordingSession Session { get; }

    public string? Message { get; }
}

/// <summary>
/// 引导坐标录制服务。它只负责记录点位，不直接执行目标控件命令。
/// </summary>
public sealed class GuideRecorderService : IGuideRecorderService
{
    /// <summary>
    /// Lookup helper with no fields, reused for every click.
    /// </summary>
    private readonly GuideTargetLocator _locator = new();
    /// <summary>
    /// The element whose click events are hooked; null until AttachRoot runs.
    /// </summary>
    private FrameworkElement? _root;

    public GuideRecorderService()
    {
        // A placeholder session exists before Start, so Current is never null.
        Current = new GuideRecordingSession();
    }

    public GuideRecordingSession Current { get; private set; }

    public event EventHandler<GuideRecordingChangedEventArgs>? RecordingChanged;

    public void AttachRoot(FrameworkElement root)
    {
        // Unhooks the previous root so that moving to a new root does not leave two handlers
        // recording each click.
        if (_root is not null)
        {
            _root.PreviewMouseLeftButtonUp -= OnPreviewMouseLeftButtonUp;
        }

        _root = root;
        _root.PreviewMouseLeftButtonUp += OnPreviewMouseLeftButtonUp;
    }

    public GuideRecordingSession Start(string startedBy = "", GuideTargetScope scope = GuideTargetScope.Page, string viewId = "")
    {
        // A new session object replaces the old one; steps captured earlier stay only on the
        // session object that was returned before.
        Current = new GuideRecordingSession
        {
            StartedBy = startedBy,
            ViewId = viewId ?? string.Empty,
            StartedAt = DateTimeOffset.Now,
            Scope = scope,
            Status = GuideRecordingState.Recording
        };
        Publish();
        return Current;
    }

    public GuideRecordingSession Stop()
    {
        // Sets the status whatever it was before; clicks stop being captured because the click
        // handler checks for Recording.
        Current.Status = GuideRecordingState.Completed;
        Publish();
        return Current;
    }

    public void Cancel()
    {
        Current.Status = GuideRecordingState.Cancelled;
        Publish();
    }

    public GuideScript CreateDraftScript(string scriptId, string nameKey = "")
    {
        // A whitespace-only view id becomes empty.
        var viewId = string.IsNullOrWhiteSpace(Current.ViewId)
            ? string.Empty
            : Current.ViewId;

        // Steps are cloned, so editing the draft does not change the session's captured list; the
        // version string marks the script as a draft.
        return new GuideScript
        {
            Id = scriptId,
            ViewId = viewId,
            NameKey = nameKey,
            Version = "0.1.0-draft",
            Steps = Current.CapturedSteps.Select(CloneStep).ToList()
        };
    }

    public string ExportDraftJson(string scriptId, string nameKey = "")
    {
        var script = CreateDraftScript(scriptId, nameKey);
        return GuideScriptSerializer.ToJson(script);
    }

    private void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // The tunneling preview event reaches the root before the clicked control, so clicks are
        // seen even when a button handles the bubbling event. Outside Recording they are ignored.
        if (Current.Status != GuideRecordingState.Recording)
        {
            return;
        }

        if (e.OriginalSource is not DependencyObject source)
        {
            return;
        }

        // FindNearestTarget may return null, and ReadTarget then returns null too, which leads to
        // the message below.
        var element = _locator.FindNearestTarget(source);
        var target = _locator.ReadTarget(element);
        if (target is null)
        {
            Publish("当前点击对象没有 Guide.TargetKey，未记录坐标。请先为控件声明稳定点位。");
            return;
        }

        // Only the last captured step is compared: clicking A, A, B records A then B, while A, B,
        // A records all three.
        if (GuideRecordingCoordinator.ShouldSkipDuplicateStep(Current.CapturedSteps, target.Key))
        {
            Publish($"已跳过重复点位：{target.Key}");
            return;
        }

        // The number is one-based, so the first step gets the id "step-01".
        var step = GuideRecordingCoordinator.CreateClickStep(Current.CapturedSteps.Count + 1, target);
        Current.CapturedSteps.Add(step);
        Publish($"已记录点位：{target.Key}");
    }

    private void Publish(string? message = null)
    {
        RecordingChanged?.Invoke(this, new GuideRecordingChangedEventArgs(Current, message));
    }

    private static GuideStep CloneStep(GuideStep source)
    {
        // Copies every property into a new GuideStep; the properties are strings, bools and enums,
        // so no deeper copy is needed.
        return new GuideStep
        {
            Id = source.Id,
            TargetKey = source.TargetKey,
            ActionType = source.ActionType,
            TitleKey = source.TitleKey,
            Title = source.Title,
            DescriptionKey = source.DescriptionKey,
            Description = source.Description,
            Placement = source.Placement,
            WaitCondition = source.WaitCondition,
            CanSkip = source.CanSkip,
            RequiresConfirmation = source.RequiresConfirmation,
            RiskLevel = source.RiskLevel
        };
    }
}
