namespace BRAVANIA.Motion.Enums;

/// <summary>Status flags of a motion axis.</summary>
[Flags]
public enum MotionStatus
{
    None = 0,
    ServoEnabled = 1,
    Homed = 2,
    HomingInProgress = 4,
    HomeRequired = 8,
    HomeFault = 16,
    ServoFault = 32
}
