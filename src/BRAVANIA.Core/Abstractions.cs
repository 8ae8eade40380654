using BRAVANIA.Core.Models;

namespace BRAVANIA.Core.Abstractions;

/// <summary>Toast severity; <see cref="Information"/> is the same level as <see cref="Info"/>.</summary>
public enum ToastLevel
{
    Info,
    Information = Info,
    Success,
    Warning,
    Error
}

/// <summary>Non-modal notifications, implemented by the host or by <c>ToastService</c>.</summary>
public interface IToastService
{
    void Show(string message, ToastLevel level = ToastLevel.Info, int durationMs = 3000);
}

/// <summary>Platform log, handed in by the host.</summary>
public interface ILogService
{
    void Debug(string message);

    void Info(string message);

    void Warn(string message);

    void Error(string message, Exception exception);
}

/// <summary>Modal message dialogs, handed in by the host.</summary>
public interface IMessageDialogService
{
    void ShowInfo(string message, string title);

    void ShowWarning(string message, string title);

    void ShowError(string message, string title);

    bool ShowConfirm(string message, string title);
}

/// <summary>Permission checks of the logged-in user, handed in by the host.</summary>
public interface ISecurityService
{
    bool HasPermission(string code);
}

/// <summary>Audit trail of secured operations, handed in by the host.</summary>
public interface ISecurityAuditService
{
}

/// <summary>Active alarms of the machine, handed in by the host.</summary>
public interface IAlarmService
{
    IEnumerable<Alarm> GetActiveAlarms();
}
