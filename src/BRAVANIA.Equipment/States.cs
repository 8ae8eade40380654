namespace BRAVANIA.Equipment.States;

/// <summary>Runtime state of equipment, stations and modules.</summary>
public enum EquipmentState
{
    Idle,
    Ready,
    Running,
    Standby,
    Initializing,
    Pause,
    Resetting,
    Maintenance,
    Error,
    Fault,
    AlarmStop,
    EmergencyStop,
    SafetyOnBeforeNextTest,
    Offline,
    NotConnected
}
