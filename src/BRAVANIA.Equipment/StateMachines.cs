namespace BRAVANIA.Equipment.StateMachines;

/// <summary>A state machine's current state, with a notification on each change.</summary>
public interface IStateMachine<TState>
{
    TState CurrentState { get; }

    event EventHandler<StateChangedEventArgs<TState>>? StateChanged;
}

/// <summary>The state a state machine has moved to.</summary>
public sealed class StateChangedEventArgs<TState> : EventArgs
{
    public StateChangedEventArgs(TState newState)
    {
        NewState = newState;
    }

    public TState NewState { get; }
}
