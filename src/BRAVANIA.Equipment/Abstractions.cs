using BRAVANIA.Equipment.StateMachines;
using BRAVANIA.Equipment.States;

namespace BRAVANIA.Equipment.Abstractions;

/// <summary>The machine's equipment runtime, handed in by the host.</summary>
public interface IEquipmentService
{
    IEquipment? Current { get; }

    void ReportEmergencyStop(string? reason);

    Task ResetAsync();
}

public interface IEquipment
{
    string Name { get; }

    IStateMachine<EquipmentState> StateMachine { get; }

    IReadOnlyList<IStation> Stations { get; }
}

public interface IStation
{
    string Id { get; }

    string Key { get; }

    string Name { get; }

    IStateMachine<EquipmentState> StateMachine { get; }

    IReadOnlyList<IModule> Modules { get; }
}

public interface IModule
{
    string Id { get; }

    string Name { get; }

    IStateMachine<EquipmentState> StateMachine { get; }

    IReadOnlyList<IComponent> Components { get; }
}

/// <summary>A device of a module, with the axis numbers and IO points it uses.</summary>
public interface IComponent
{
    string Id { get; }

    string Name { get; }

    string Type { get; }

    IReadOnlyList<int> AxisNumbers { get; }

    IReadOnlyList<int> AnalogInputChannels { get; }

    IReadOnlyList<int> OutputPoints { get; }

    IReadOnlyList<int> InputPoints { get; }
}

/// <summary>OEE figures of the machine, handed in by the host.</summary>
public interface IOeeService
{
    double RunTimeSec { get; }

    int TotalCount { get; }

    int GoodCount { get; }

    int DefectCount { get; }

    double OeeValue { get; }

    double Availability { get; }

    double Performance { get; }

    double Quality { get; }
}
