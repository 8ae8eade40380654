using BRAVANIA.Core.Models;

namespace BRAVANIA.Core.Events;

/// <summary>Platform event bus, handed in by the host.</summary>
public interface ISDMEventBus
{
    /// <summary>Subscribes to events of one type; disposing the result ends the subscription.</summary>
    IDisposable Subscribe<TEvent>(Action<TEvent> handler);
}

/// <summary>Published when a user logs in or out.</summary>
public sealed class LoginStateChangedEvent
{
}

/// <summary>Published when an alarm is raised.</summary>
public sealed class AlarmTriggeredEvent
{
    public Alarm? Alarm { get; set; }
}

/// <summary>Published when an alarm is cleared.</summary>
public sealed class AlarmClearedEvent
{
    public Alarm? Alarm { get; set; }
}

/// <summary>Published when an alarm changes state.</summary>
public sealed class AlarmChangedEvent
{
    public AlarmChangedEventArgs Args { get; set; } = new();
}
