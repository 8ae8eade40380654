namespace BRAVANIA.Controls.Wpf.ViewModels;

using BRAVANIA.Controls.Wpf.Mvvm;
using BRAVANIA.Equipment.Abstractions;
using BRAVANIA.Equipment.States;
using BRAVANIA.Equipment.StateMachines;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;

/// <summary>
/// Read-only Cockpit view model exposing module id/name, the child Components it owns,
/// and the module's own runtime state. The state is kept in sync with the module's state
/// machine on the UI dispatcher, and propagated to each child component view model so the
/// whole tree reflects the module's state as one unit.
/// </summary>
public sealed class ModuleSummaryViewModel : ObservableObject, IDisposable
{
    private readonly IModule _module;
    private readonly Dispatcher _dispatcher;
    private EquipmentState _state;
    private bool _disposed;

    public ModuleSummaryViewModel(IModule module)
    {
        this._module = module ?? throw new ArgumentNullException(nameof(module));
        // This is null when no WPF Application is running. State changes are then applied on
        // whatever thread raises them.
        this._dispatcher = Application.Current?.Dispatcher;
        this._state = module.StateMachine.CurrentState;

        var components = new List<ComponentResourceViewModel>();
        foreach (var component in module.Components)
        {
            // Components start with the state captured above, so they match State before any event
            // arrives.
            components.Add(new ComponentResourceViewModel(component, this._state));
        }

        this.Components = new ReadOnlyCollection<ComponentResourceViewModel>(components);
        // Subscribe last, so a change raised from another thread never finds Components
        // unassigned.
        module.StateMachine.StateChanged += this.OnStateChanged;
    }

    public string Id => this._module.Id;

    public string Name => this._module.Name;

    public IReadOnlyList<ComponentResourceViewModel> Components { get; }

    public bool HasComponents => this.Components.Count > 0;

    public EquipmentState State
    {
        get => this._state;
        private set => this.SetProperty(ref this._state, value, nameof(this.State));
    }

    public string StateText => this._state.ToString();

    private void OnStateChanged(object sender, StateChangedEventArgs<EquipmentState> e)
    {
        if (this._disposed)
        {
            return;
        }

        // The state machine may raise from a worker thread. Bindings and component updates are
        // marshalled to the UI thread without blocking the raiser.
        if (this._dispatcher != null && !this._dispatcher.CheckAccess())
        {
            this._dispatcher.BeginInvoke(() => this.UpdateState(e.NewState));
            return;
        }

        this.UpdateState(e.NewState);
    }

    private void UpdateState(EquipmentState newState)
    {
        this.State = newState;
        // StateText derives from _state and is raised here explicitly, even when State itself did
        // not change.
        this.OnPropertyChanged(nameof(this.StateText));

        // Propagate the module's state down to its components so the whole tree reflects
        // it as one unit.
        foreach (var component in this.Components)
        {
            component.State = newState;
        }
    }

    public void Dispose()
    {
        // Dispose is idempotent. A second call does nothing.
        if (this._disposed)
        {
            return;
        }

        this._disposed = true;
        // Detaches from the module's state machine, so that machine stops calling into this view
        // model.
        this._module.StateMachine.StateChanged -= this.OnStateChanged;
    }
}
