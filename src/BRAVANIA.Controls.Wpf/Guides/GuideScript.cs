/*
 * Data model for UI guide scripts. A script holds an ordered list of steps, and each step names a
 * target key and the user action it waits for. GuideSessionSnapshot is the init-only state that
 * GuideService publishes while it plays a script.
 */
using System;
using System.Collections.Generic;
using BRAVANIA.Core.Abstractions;

namespace BRAVANIA.Controls.Wpf.Guides;

/// <summary>
/// UI 引导脚本。它独立于硬件 Flow 脚本，只描述页面高亮、说明和用户动作等待条件。
/// </summary>
public sealed class GuideScript
{
    public string Id { get; set; } = string.Empty;

    public string ViewId { get; set; } = string.Empty;

    public string NameKey { get; set; } = string.Empty;

    /// <summary>
    /// Drafts built by the recorder use "0.1.0-draft" instead.
    /// </summary>
    public string Version { get; set; } = "1.0.0";

    public string OwnerPluginId { get; set; } = string.Empty;

    public List<GuideStep> Steps { get; set; } = new();
}

/// <summary>
/// 单个引导步骤。目标通过 Guide.TargetKey 附加属性查找，不依赖 XAML 子元素结构。
/// </summary>
public sealed class GuideStep
{
    public string Id { get; set; } = string.Empty;

    public string TargetKey { get; set; } = string.Empty;

    /// <summary>
    /// When a step keeps this default, GuideService accepts any reported action on the step's
    /// target.
    /// </summary>
    public GuideActionType ActionType { get; set; } = GuideActionType.NextButton;

    public string TitleKey { get; set; } = string.Empty;

    public string Title { get; set; } = string.Empty;

    public string DescriptionKey { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public GuidePlacement Placement { get; set; }

    /// <summary>
    /// 等待条件表达式。
    /// </summary>
    public string WaitCondition { get; set; } = string.Empty;

    /// <summary>
    /// Recorded click steps also set this to true; SkipCurrentStep ignores steps where it is false.
    /// </summary>
    public bool CanSkip { get; set; } = true;

    public bool RequiresConfirmation { get; set; }

    public GuideRiskLevel RiskLevel { get; set; }
}

/// <summary>
/// 运行时引导状态。状态机保持显式，禁止直接从 ViewModel 跳到执行链。
/// </summary>
public sealed class GuideSessionSnapshot
{
    public GuideRunState State { get; init; }

    public GuideScript? Script { get; init; }

    public GuideStep? Step { get; init; }

    /// <summary>
    /// Set to -1 when the snapshot has no step.
    /// </summary>
    public int StepIndex { get; init; }

    public int StepCount { get; init; }

    public string? Message { get; init; }

    /// <summary>
    /// Failed counts as active, so a failed guide blocks recording until it is cancelled. States
    /// such as LoadingGuide, VerifyingResult, Completed and Cancelled do not count as active.
    /// </summary>
    public bool IsActive => State is GuideRunState.ResolvingTarget
        or GuideRunState.ShowingStep
        or GuideRunState.WaitingUserAction
        or GuideRunState.Failed;
}
