/*
 * Checks the cockpit view models. ComponentResourceViewModel picks one variable path from a
 * component's kind and points, reads it through IVariableService on RefreshFromVariables, and
 * formats the raw value by kind. CockpitAlarmItemViewModel turns an Alarm into display texts, with
 * fallbacks for missing parts. Small fakes supply the component and a variable store that knows a
 * single path.
 */
using BRAVANIA.Controls.Wpf.ViewModels;
using BRAVANIA.Core.Enums;
using BRAVANIA.Core.Models;
using BRAVANIA.Equipment.Abstractions;
using BRAVANIA.Equipment.States;
using BRAVANIA.Variable.Abstractions;

namespace BRAVANIA.Controls.Wpf.Tests;

public class CockpitTests
{
    /// <summary>
    /// Id and Name are fixed, while Type and the point lists are set per case, so each kind can
    /// carry decoy points that must not be read.
    /// </summary>
    private sealed class Component : IComponent
    {
        public string Id => "c1";

        public string Name => "Device";

        public string Type { get; init; } = "Device";

        public IReadOnlyList<int> AxisNumbers { get; init; } = [];

        public IReadOnlyList<int> AnalogInputChannels { get; init; } = [];

        public IReadOnlyList<int> OutputPoints { get; init; } = [];

        public IReadOnlyList<int> InputPoints { get; init; } = [];
    }

    /// <summary>
    /// Answers only the exact path it was built with and gives null for every other path, so
    /// reading a wrong path shows up as a missing value.
    /// </summary>
    private sealed class Variables(string path, object value) : IVariableService
    {
        public IVariable? Get(string requested) => requested == path ? new Variable(value) : null;

        private sealed record Variable(object? Value) : IVariable;
    }

    [Theory]
    [InlineData("Axis", "Motion/Axis2/Position", 12.345, "+12.3")]
    [InlineData("VacuumGauge", "Motion/AD/AD1", -85.4, "-85kPa")]
    [InlineData("FlowMeter", "Motion/AD/AD1", 12.5, "12.50slm")]
    [InlineData("Thermocouple", "Motion/AD/AD1", "21.26", "21.3")]
    [InlineData("SolenoidValve", "Motion/DO/DO3", true, "开")]
    [InlineData("SolenoidValve", "Motion/DO/DO3", 0, "关")]
    [InlineData("Lamp", "Motion/DO/DO3", "1", "通")]
    [InlineData("Sensor", "Motion/DI/DI4", 0.0, "断")]
    public void Component_value_is_read_from_its_first_point_and_formatted_by_kind(string type, string path, object raw, string expected)
    {
        // Each kind gets more than one point, and the expected path shows which one is read. An
        // axis reads its first axis number (2, not 5), and analog kinds read their channel rather
        // than their output. Valves and lamps read the output point rather than the input, and any
        // other kind reads its input point.
        var component = type switch
        {
            "Axis" => new Component { Type = type, AxisNumbers = [2, 5], InputPoints = [4] },
            "VacuumGauge" or "FlowMeter" or "Thermocouple" => new Component { Type = type, AnalogInputChannels = [1], OutputPoints = [3] },
            "SolenoidValve" or "Lamp" => new Component { Type = type, OutputPoints = [3], InputPoints = [4] },
            _ => new Component { Type = type, InputPoints = [4] }
        };
        var vm = new ComponentResourceViewModel(component, EquipmentState.Running);

        // The raw value may be a number, a bool or a string, and strings such as "21.26" and "1"
        // are parsed before formatting. An axis position of 12.345 becomes "+12.3", with a sign
        // and one decimal.
        vm.RefreshFromVariables(new Variables(path, raw));

        Assert.Equal(expected, vm.Value);
        Assert.True(vm.HasValue);
    }

    [Fact]
    public void Component_without_its_variable_or_points_shows_no_value()
    {
        // withPoint has input 4 but the store only knows DI9, and withoutPoints has no point at
        // all, so no path is built. Both end with HasValue false.
        var withPoint = new ComponentResourceViewModel(new Component { InputPoints = [4] }, EquipmentState.Idle);
        var withoutPoints = new ComponentResourceViewModel(new Component(), EquipmentState.Idle);

        withPoint.RefreshFromVariables(new Variables("Motion/DI/DI9", true));
        withoutPoints.RefreshFromVariables(new Variables("Motion/DI/DI4", true));

        Assert.False(withPoint.HasValue);
        Assert.False(withoutPoints.HasValue);
    }

    [Fact]
    public void Alarm_item_falls_back_to_the_alarm_id_and_category()
    {
        // With no MessageInfo and an empty SourceKey, Message falls back to AlarmId and Source
        // falls back to Category. The default OccurredTime gives an empty time text.
        var item = new CockpitAlarmItemViewModel(new Alarm
        {
            AlarmId = "ALM-7",
            Level = AlarmLevel.Critical,
            Category = "Safety",
            SourceInfo = new AlarmSourceInfo { SourceKey = "" }
        });

        Assert.Equal(("ALM-7", "Safety", "Critical", ""), (item.Message, item.Source, item.Level, item.OccurredTimeText));

        // Update rewrites the same item in place, and the time is shown as hours, minutes and
        // seconds only.
        item.Update(new Alarm
        {
            AlarmId = "ALM-7",
            Level = AlarmLevel.Error,
            Category = "Safety",
            MessageInfo = new AlarmMessageInfo { DefaultText = "Door open" },
            SourceInfo = new AlarmSourceInfo { SourceKey = "Station1.Door" },
            OccurredTime = new DateTime(2026, 3, 4, 8, 9, 10)
        });

        Assert.Equal(("Door open", "Station1.Door", "Error", "08:09:10"), (item.Message, item.Source, item.Level, item.OccurredTimeText));
    }
}
