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
/// Read-only Cockpit view model exposing station id/key/name, the modules it owns,
/// and the station's own runtime state. The state is kept in sync with the station's
/// equipment state machine on the UI dispatcher — the state the client renders for each card.
/// </summary>
public sealed class StationCardViewModel : ObservableObject, IDisposable
{
    private readonly IStation _station;
    private readonly Dispatcher _dispatcher;
    private EquipmentState _state;
    private bool _disposed;

    /// <summary>
    /// seq is only exposed through Seq for display.
    /// </summary>
    public StationCardViewModel(IStation station, int seq = 0)
    {
        this._station = station ?? throw new ArgumentNullException(nameof(station));
        this._dispatcher = Application.Current?.Dispatcher;
        this._state = station.StateMachine.CurrentState;
        this.Seq = seq;
        var modules = new List<ModuleSummaryViewModel>();
        foreach (var module in station.Modules)
        {
            // Each module view model subscribes to its own module. This card disposes them in
            // Dispose.
            modules.Add(new ModuleSummaryViewModel(module));
        }

        this.Modules = new ReadOnlyCollection<ModuleSummaryViewModel>(modules);
        // Subscribe after Modules is assigned, so a change raised from another thread never sees
        // it unset.
        station.StateMachine.StateChanged += this.OnStateChanged;
    }

    public string Id => this._station.Id;

    public string Key => this._station.Key;

    public string Name => this._station.Name;

    /// <summary>
    /// Numeric sequence of the station, shown on the station card. Defaults to 0.
    /// </summary>
    public int Seq { get; }

    public IReadOnlyList<ModuleSummaryViewModel> Modules { get; }

    public bool HasModules => this.Modules.Count > 0;

    public EquipmentState State
    {
        get => this._state;
        private set
        {
            // StateText is re-raised only when the state actually changed.
            if (this.SetProperty(ref this._state, value, nameof(this.State)))
            {
                this.OnPropertyChanged(nameof(this.StateText));
            }
        }
    }

    public string StateText => this._state.ToString();

    private void OnStateChanged(object sender, StateChangedEventArgs<EquipmentState> e)
    {
        if (this._disposed)
        {
            return;
        }

        // Events from a non-UI thread are queued asynchronously onto the dispatcher. Without a
        // dispatcher they are applied in place.
        if (this._dispatcher != null && !this._dispatcher.CheckAccess())
        {
            this._dispatcher.BeginInvoke(() => this.State = e.NewState);
            return;
        }

        this.State = e.NewState;
    }

    public void Dispose()
    {
        if (this._disposed)
        {
            return;
        }

        // The flag is set first, so the handler ignores events that race with disposal.
        this._disposed = true;
        this._station.StateMachine.StateChanged -= this.OnStateChanged;

        // Disposing each module view model detaches it from its own state machine too.
        foreach (var module in this.Modules)
        {
            module.Dispose();
        }
    }
}
