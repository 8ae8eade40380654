/*
 * Drives a four-lamp signal tower display, with a caption, from two possible sources on the shared
 * event bus. A SignalTowerStateEvent copies lamp states, visibility and caption directly. An
 * EquipmentRuntimeChangedEvent maps the current equipment state to a fixed pattern, but only until
 * the first tower event arrives. Both handlers move their work to the WPF dispatcher when called
 * from another thread, so bound properties are set on the UI thread. Dispose drops whichever
 * subscriptions exist.
 */
namespace BRAVANIA.Controls.Wpf.ViewModels;

using BRAVANIA.Controls.Wpf.Controls;
using BRAVANIA.Controls.Wpf.Mvvm;
using BRAVANIA.Core.Events;
using BRAVANIA.Equipment.Abstractions;
using BRAVANIA.Equipment.Events;
using BRAVANIA.Equipment.States;
using System;
using System.Windows;
using System.Windows.Threading;
using Localization = BRAVANIA.Controls.Wpf.Localization;

/// <summary>
/// Exposes the runtime Red/Yellow/Green/Blue indicator <see cref="LedState"/> plus each
/// indicator's visibility and a device-state caption.
///
/// Subscribes to <see cref="ISDMEventBus"/> <see cref="SignalTowerStateEvent"/> broadcasts.
/// Until such an event has been received, equipment runtime changes are handled by mapping
/// the current equipment state to a fixed LED pattern and caption.
/// </summary>
public class SignalTowerViewModel : ObservableObject, IDisposable
{
    private readonly IEquipmentService _equipmentService;
    private readonly IDisposable _subscription;
    private readonly IDisposable _runtimeSubscription;
    /// <summary>
    /// Once this flag is set by a tower event, it is never cleared, so the runtime fallback stays
    /// off for the rest of this instance's life.
    /// </summary>
    private bool _hasPluginEvents;
    private LedState _redState;
    private LedState _yellowState;
    private LedState _greenState;
    private LedState _blueState;
    private bool _redVisible = true;
    private bool _yellowVisible = true;
    private bool _greenVisible = true;
    private bool _blueVisible = true;
    /// <summary>
    /// The page starts out showing the offline caption, with all lamps Off and visible, until
    /// either source reports.
    /// </summary>
    private string _deviceStateText = Localization.Loc.T("Controls.SignalTowerStateOffline", "离线");

    /// <summary>
    /// Creates a new signal tower view model.
    /// </summary>
    /// <param name="eventBus">The optional shared event bus used to observe signal state and equipment runtime changes.</param>
    /// <param name="equipmentService">
    /// The optional equipment runtime whose current state drives the fallback LED pattern.
    /// </param>
    public SignalTowerViewModel(ISDMEventBus eventBus = null, IEquipmentService equipmentService = null)
    {
        this._equipmentService = equipmentService;

        // With no bus, no subscription is made and the properties keep their initial values unless
        // they are set from outside.
        if (eventBus != null)
        {
            this._subscription = eventBus.Subscribe<SignalTowerStateEvent>(this.OnSignalTowerStateEvent);
        }

        if (equipmentService != null)
        {
            // This subscription needs both the bus and the equipment service. The event's payload
            // is ignored, and the handler reads the current state from the service instead.
            this._runtimeSubscription = eventBus?.Subscribe<EquipmentRuntimeChangedEvent>(_ => this.OnRuntimeChangedFallback(this, EventArgs.Empty));
        }
    }

    public LedState RedState
    {
        get => this._redState;
        set => this.SetProperty(ref this._redState, value, nameof(this.RedState));
    }

    public LedState YellowState
    {
        get => this._yellowState;
        set => this.SetProperty(ref this._yellowState, value, nameof(this.YellowState));
    }

    public LedState GreenState
    {
        get => this._greenState;
        set => this.SetProperty(ref this._greenState, value, nameof(this.GreenState));
    }

    public LedState BlueState
    {
        get => this._blueState;
        set => this.SetProperty(ref this._blueState, value, nameof(this.BlueState));
    }

    public bool RedVisible
    {
        get => this._redVisible;
        set => this.SetProperty(ref this._redVisible, value, nameof(this.RedVisible));
    }

    public bool YellowVisible
    {
        get => this._yellowVisible;
        set => this.SetProperty(ref this._yellowVisible, value, nameof(this.YellowVisible));
    }

    public bool GreenVisible
    {
        get => this._greenVisible;
        set => this.SetProperty(ref this._greenVisible, value, nameof(this.GreenVisible));
    }

    public bool BlueVisible
    {
        get => this._blueVisible;
        set => this.SetProperty(ref this._blueVisible, value, nameof(this.BlueVisible));
    }

    public string DeviceStateText
    {
        get => this._deviceStateText;
        set => this.SetProperty(ref this._deviceStateText, value, nameof(this.DeviceStateText));
    }

    private void OnSignalTowerStateEvent(SignalTowerStateEvent e)
    {
        // The flag is set before the dispatcher hop, so a fallback call that is already queued
        // will see it and skip its own update.
        this._hasPluginEvents = true;

        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher != null && !dispatcher.CheckAccess())
        {
            dispatcher.BeginInvoke(() => this.ApplyEvent(e));
            return;
        }

        this.ApplyEvent(e);
    }

    private void ApplyEvent(SignalTowerStateEvent e)
    {
        this.RedState = ToLedState(e.Red);
        this.YellowState = ToLedState(e.Yellow);
        this.GreenState = ToLedState(e.Green);
        this.BlueState = ToLedState(e.Blue);
        this.RedVisible = e.RedVisible;
        this.YellowVisible = e.YellowVisible;
        this.GreenVisible = e.GreenVisible;
        this.BlueVisible = e.BlueVisible;
        this.DeviceStateText = e.StateText;
    }

    /// <summary>
    /// Any code other than 0 to 3, including negatives, shows as Off. For example, 2 gives
    /// SlowBlink, and 7 gives Off.
    /// </summary>
    private static LedState ToLedState(int indicator) => indicator switch
    {
        0 => LedState.Off,
        1 => LedState.On,
        2 => LedState.SlowBlink,
        3 => LedState.FastBlink,
        _ => LedState.Off
    };

    /// <summary>Runtime-change fallback: while no signal tower event has been received,
    /// maps the current equipment state to a fixed LED pattern and caption
    /// (Running/Standby/Initializing/Pause/Resetting/Fault); a missing or other state
    /// is shown as offline.</summary>
    private void OnRuntimeChangedFallback(object sender, EventArgs e)
    {
        // This check runs again after the dispatcher hop below, so a tower event that arrives in
        // between still wins.
        if (this._hasPluginEvents || this._equipmentService == null)
        {
            return;
        }

        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher != null && !dispatcher.CheckAccess())
        {
            // The handler queues itself again on the UI thread instead of copying the mapping, so
            // the flag check and the state read both happen there.
            dispatcher.BeginInvoke(() => this.OnRuntimeChangedFallback(sender, e));
            return;
        }

        (LedState Red, LedState Yellow, LedState Green, LedState Blue, string Text) tower = this._equipmentService.Current?.StateMachine?.CurrentState switch
        {
            EquipmentState.Fault => (LedState.FastBlink, LedState.Off, LedState.Off, LedState.Off, Localization.Loc.T("Controls.SignalTowerStateFault", "故障")),
            EquipmentState.Running => (LedState.Off, LedState.Off, LedState.On, LedState.Off, Localization.Loc.T("Controls.SignalTowerStateRunning", "运行中")),
            EquipmentState.Standby => (LedState.Off, LedState.Off, LedState.SlowBlink, LedState.Off, Localization.Loc.T("Controls.SignalTowerStateStandby", "待机")),
            EquipmentState.Initializing => (LedState.Off, LedState.On, LedState.Off, LedState.SlowBlink, Localization.Loc.T("Controls.SignalTowerStateInitializing", "初始化中")),
            EquipmentState.Pause => (LedState.Off, LedState.SlowBlink, LedState.Off, LedState.Off, Localization.Loc.T("Controls.SignalTowerStatePaused", "暂停")),
            EquipmentState.Resetting => (LedState.Off, LedState.On, LedState.Off, LedState.On, Localization.Loc.T("Controls.SignalTowerStateResetting", "复位中")),
            _ => (LedState.Off, LedState.Off, LedState.Off, LedState.SlowBlink, Localization.Loc.T("Controls.SignalTowerStateOffline", "离线"))
        };

        // For example, Initializing gives Yellow On and Blue SlowBlink with the caption "初始化中". A
        // null current equipment, a null state machine, or an unlisted state gives only Blue
        // SlowBlink with the offline caption. The visibility flags are not touched here.
        this.RedState = tower.Red;
        this.YellowState = tower.Yellow;
        this.GreenState = tower.Green;
        this.BlueState = tower.Blue;
        this.DeviceStateText = tower.Text;
    }

    public void Dispose()
    {
        // Either subscription can be null, depending on what was passed to the constructor, hence
        // the null-conditional calls.
        this._subscription?.Dispose();
        this._runtimeSubscription?.Dispose();
    }
}
