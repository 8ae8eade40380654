/*
 * Defines severity levels from Trace to Fatal and a timestamped log entry that carries one.
 */
namespace BRAVANIA.Controls.Wpf.Logging;

public enum BRAVANIALogLevel
{
    Trace,
    Debug,
    Info,
    Warning,
    Error,
    Fatal
}

public interface ISDMLogEntry
{
    DateTime Timestamp { get; }
    BRAVANIALogLevel Level { get; }
    string Message { get; }
}
