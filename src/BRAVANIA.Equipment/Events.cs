namespace BRAVANIA.Equipment.Events;

/// <summary>Published when the equipment's state or structure changes.</summary>
public sealed class EquipmentRuntimeChangedEvent
{
}

/// <summary>Published when the OEE figures change.</summary>
public sealed class OeeDataChangedEvent
{
}

/// <summary>
/// Signal tower lights: 0 off, 1 on, 2 slow blink, 3 fast blink; each light can be hidden.
/// </summary>
public sealed class SignalTowerStateEvent
{
    public int Red { get; set; }

    public int Yellow { get; set; }

    public int Green { get; set; }

    public int Blue { get; set; }

    public bool RedVisible { get; set; } = true;

    public bool YellowVisible { get; set; } = true;

    public bool GreenVisible { get; set; } = true;

    public bool BlueVisible { get; set; } = true;

    public string StateText { get; set; } = string.Empty;
}
