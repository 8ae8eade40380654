namespace BRAVANIA.Core.Enums;

/// <summary>Alarm severity, in rising order.</summary>
public enum AlarmLevel
{
    Info,
    Warning,
    Error,
    Critical,
    Fatal
}
