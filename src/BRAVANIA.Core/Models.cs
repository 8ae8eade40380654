using BRAVANIA.Core.Enums;

namespace BRAVANIA.Core.Models;

/// <summary>Category of a work point.</summary>
public enum PointCategory
{
}

/// <summary>One alarm occurrence.</summary>
public sealed class Alarm
{
    public string AlarmId { get; set; } = string.Empty;

    public AlarmLevel Level { get; set; }

    public AlarmMessageInfo? MessageInfo { get; set; }

    public AlarmSourceInfo? SourceInfo { get; set; }

    public string Category { get; set; } = string.Empty;

    public DateTime OccurredTime { get; set; }
}

/// <summary>Message text of an alarm.</summary>
public sealed class AlarmMessageInfo
{
    public string? DefaultText { get; set; }
}

/// <summary>Where an alarm comes from.</summary>
public sealed class AlarmSourceInfo
{
    public string? SourceKey { get; set; }
}

/// <summary>Details of an alarm state change.</summary>
public sealed class AlarmChangedEventArgs : EventArgs
{
}
