/*
 * Plays a guide script as a state machine over its steps. StartAsync loads a script and advances
 * to the first step. Each step is resolved by searching the attached root for its target key, then
 * waits until NotifyTargetAction, CompleteCurrentStep or SkipCurrentStep moves on; MovePrevious
 * steps back and Cancel ends early. Every transition replaces Current with a new snapshot and
 * raises SessionChanged. The script and index are cleared when the guide completes or is
 * cancelled, and without AttachRoot every step fails.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using BRAVANIA.Controls.Wpf.Localization;
using BRAVANIA.Core.Abstractions;

namespace BRAVANIA.Controls.Wpf.Guides;

/// <summary>
/// 教学速览状态机。它只推进步骤和事件，不直接执行 Flow 或设备命令。
/// </summary>
public sealed class GuideService : IGuideService
{
    /// <summary>
    /// Optional; each log call is skipped when it is null.
    /// </summary>
    private readonly ILogService? _logger;
    private FrameworkElement? _root;
    private GuideScript? _script;
    /// <summary>
    /// -1 means no step is selected; MoveNext turns it into 0 for the first step.
    /// </summary>
    private int _stepIndex = -1;

    public GuideService(ILogService? logger = null)
    {
        _logger = logger;
        // The idle snapshot has no script, a step index of -1 and a step count of 0.
        Current = CreateSnapshot(GuideRunState.Idle, null);
    }

    public GuideSessionSnapshot Current { get; private set; }

    public event EventHandler<GuideSessionChangedEventArgs>? SessionChanged;

    public void AttachRoot(FrameworkElement root)
    {
        _root = root;
    }

    /// <summary>
    /// Runs synchronously and returns a completed task, and a token that is already cancelled
    /// throws before any state changes. Starting again replaces a running script without publishing
    /// Cancelled.
    /// </summary>
    public Task StartAsync(GuideScript script, CancellationToken cancellationToken = default)
    {
        if (script is null) throw new ArgumentNullException(nameof(script));
        cancellationToken.ThrowIfCancellationRequested();

        _script = script;
        _stepIndex = -1;
        Publish(GuideRunState.LoadingGuide, null, Loc.T("Controls.Guide.Loading", "正在加载引导..."));
        _logger?.Info($"Guide started: {script.Id}");
        // A script with no steps goes straight from LoadingGuide to Completed.
        MoveNext();
        return Task.CompletedTask;
    }

    public void MoveNext()
    {
        if (_script is null || _script.Steps.Count == 0)
        {
            Complete();
            return;
        }

        var next = _stepIndex + 1;
        // Past the last step the guide completes; for example, at index 2 of 3 steps, next is 3.
        if (next >= _script.Steps.Count)
        {
            Complete();
            return;
        }

        _stepIndex = next;
        ResolveCurrentStep();
    }

    public void MovePrevious()
    {
        if (_script is null || _script.Steps.Count == 0)
        {
            return;
        }

        // From the first step the index stays at 0 and that step is resolved again. After Complete
        // or Cancel the script is null, so the check above returns early.
        _stepIndex = Math.Max(0, _stepIndex - 1);
        ResolveCurrentStep();
    }

    public void CompleteCurrentStep()
    {
        // A Failed step still counts as a current step, so completing it moves past a missing
        // target. Once the guide has finished, calls do nothing.
        if (Current.Step is null || Current.State is GuideRunState.Completed or GuideRunState.Cancelled)
        {
            return;
        }

        // Subscribers see VerifyingResult just before the next step or Completed is published.
        Publish(GuideRunState.VerifyingResult, Current.Step);
        MoveNext();
    }

    public void SkipCurrentStep()
    {
        // Skipping applies only to skippable steps and then follows the same path as completing.
        if (Current.Step is null || !Current.Step.CanSkip)
        {
            return;
        }

        _logger?.Info($"Guide step skipped: {Current.Step.Id}");
        CompleteCurrentStep();
    }

    public void Cancel()
    {
        // A Failed guide can still be cancelled; idle or finished sessions are left as they are.
        if (Current.State is GuideRunState.Idle or GuideRunState.Cancelled or GuideRunState.Completed)
        {
            return;
        }

        // Published before clearing, so the snapshot still carries the script.
        Publish(GuideRunState.Cancelled, Current.Step, Loc.T("Controls.Guide.Cancelled", "引导已取消"));
        _logger?.Info($"Guide cancelled: {_script?.Id}");
        _script = null;
        _stepIndex = -1;
    }

    /// <summary>
    /// UI 工作者或服务可以上报用户动作。只有当前步骤等待对应动作时才推进。
    /// </summary>
    public void NotifyTargetAction(string targetKey, GuideActionType actionType)
    {
        var step = Current.Step;
        // Reports are ignored unless a step is waiting, so actions during ResolvingTarget or after
        // Failed do not advance the guide.
        if (step is null || Current.State != GuideRunState.WaitingUserAction)
        {
            return;
        }

        if (!string.Equals(step.TargetKey, targetKey, StringComparison.Ordinal))
        {
            return;
        }

        // A NextButton step accepts any action on its target, such as a ClickTarget report; every
        // other step needs the exact action type.
        if (step.ActionType == actionType || step.ActionType == GuideActionType.NextButton)
        {
            CompleteCurrentStep();
        }
    }

    private void ResolveCurrentStep()
    {
        var step = CurrentStep;
        if (step is null)
        {
            Complete();
            return;
        }

        // Listeners see ResolvingTarget, then either Failed, or ShowingStep followed at once by
        // WaitingUserAction.
        Publish(GuideRunState.ResolvingTarget, step);

        if (_root is null)
        {
            Publish(GuideRunState.Failed, step, Loc.T("Controls.Guide.RootMissing", "引导宿主尚未就绪"));
            _logger?.Warn($"Guide root missing: {_script?.Id}/{step.Id}");
            return;
        }

        // A step with a blank key is shown without searching the tree.
        if (!string.IsNullOrWhiteSpace(step.TargetKey))
        {
            // Only loaded elements count as found, so a target on a page that has not loaded yet
            // fails the step.
            var target = new GuideTargetLocator().FindTarget(_root, step.TargetKey);
            if (target is null)
            {
                var message = string.Format(Loc.T("Controls.Guide.TargetMissingFormat", "找不到引导点位：{0}"), step.TargetKey);
                Publish(GuideRunState.Failed, step, message);
                _logger?.Warn($"Guide target missing: {step.TargetKey}");
                return;
            }
        }

        Publish(GuideRunState.ShowingStep, step);
        Publish(GuideRunState.WaitingUserAction, step);
    }

    /// <summary>
    /// Null when no script is loaded or the index is out of range.
    /// </summary>
    private GuideStep? CurrentStep
        => _script is null || _stepIndex < 0 || _stepIndex >= _script.Steps.Count
            ? null
            : _script.Steps[_stepIndex];

    private void Complete()
    {
        // Published before the script is cleared, so the completed snapshot still names it.
        Publish(GuideRunState.Completed, null, Loc.T("Controls.Guide.Completed", "引导已完成"));
        _logger?.Info($"Guide completed: {_script?.Id}");
        _script = null;
        _stepIndex = -1;
    }

    private void Publish(GuideRunState state, GuideStep? step, string? message = null)
    {
        Current = CreateSnapshot(state, step, message);
        SessionChanged?.Invoke(this, new GuideSessionChangedEventArgs(Current));
    }

    private GuideSessionSnapshot CreateSnapshot(GuideRunState state, GuideStep? step, string? message = null)
    {
        // StepIndex is -1 whenever there is no step, even if _stepIndex is set; StepCount is 0
        // when there is no script.
        return new GuideSessionSnapshot
        {
            State = state,
            Script = _script,
            Step = step,
            StepIndex = step is null ? -1 : _stepIndex,
            StepCount = _script?.Steps.Count ?? 0,
            Message = message
        };
    }
}
