/*
 * Presents one equipment component for display: its identity, a settable EquipmentState, and a
 * Value text read from a single variable. The constructor picks the variable path, unit and number
 * format once. Each RefreshFromVariables call then reads that path from the variable service and
 * formats it by kind, as a signed axis position, a scaled analog reading, or a two-word on/off
 * text.
 */
using BRAVANIA.Controls.Wpf.Mvvm;
using BRAVANIA.Equipment.Abstractions;
using BRAVANIA.Equipment.States;
using BRAVANIA.Variable.Abstractions;
using System;
using System.Globalization;

namespace BRAVANIA.Controls.Wpf.ViewModels;

public sealed class ComponentResourceViewModel : ObservableObject
{
    /// <summary>
    /// Setting State goes through SetProperty, so bindings are notified only when the value
    /// changes.
    /// </summary>
    private EquipmentState _state;

    private string _value = string.Empty;
    private readonly string _analogUnit = string.Empty;
    private readonly string _analogFormat = "F1";

    private enum ValueKind { None, Axis, Analog, Output, Input }
    private readonly ValueKind _valueKind;
    private readonly string? _variablePath;

    /// <summary>True when the component type name contains "Valve" — renders 开/关 instead of 通/断 for Do outputs.</summary>
    private readonly bool _isValve;

    public ComponentResourceViewModel(IComponent component, EquipmentState state)
    {
        Id = component.Id;
        Name = component.Name;
        Type = component.Type;
        _state = state;
        _isValve = Contains(Type, "Valve");

        (ValueKind kind, string? path, string unit, string format) = ResolvePrimarySource(component);
        _valueKind = kind;
        _variablePath = path;
        _analogUnit = unit;
        _analogFormat = format;
    }

    public string Id { get; }

    public string Name { get; }

    public string Type { get; }

    public EquipmentState State
    {
        get => _state;
        set => SetProperty(ref _state, value);
    }

    public string Value
    {
        get => _value;
        // HasValue is derived from _value, so it is re-announced whenever Value actually changes.
        private set
        {
            if (SetProperty(ref _value, value))
            {
                OnPropertyChanged(nameof(HasValue));
            }
        }
    }

    public bool HasValue => !string.IsNullOrEmpty(_value);

    /// <summary>
    /// When the service is missing, the component has no source, or the variable or its value is
    /// null, the method returns and keeps the previous Value.
    /// </summary>
    public void RefreshFromVariables(IVariableService? variableService)
    {
        if (variableService is null || _valueKind == ValueKind.None || _variablePath is null)
        {
            return;
        }

        object? raw = variableService.Get(_variablePath)?.Value;
        if (raw is null)
        {
            return;
        }

        Value = _valueKind switch
        {
            ValueKind.Axis => FormatAxis(raw),
            ValueKind.Analog => FormatAnalog(raw),
            ValueKind.Output => AsBool(raw) ? (_isValve ? "开" : "通") : (_isValve ? "关" : "断"),
            ValueKind.Input => AsBool(raw) ? "通" : "断",
            _ => _value,
        };
    }

    /// <summary>
    /// Only the first source found is used, in the priority axis, analog input, output point, input
    /// point. For example, a component with an axis and an output point shows only axis 0's
    /// position.
    /// </summary>
    private static (ValueKind Kind, string? Path, string Unit, string Format) ResolvePrimarySource(
        IComponent component)
    {
        if (component.AxisNumbers.Count > 0)
        {
            return (ValueKind.Axis, $"Motion/Axis{component.AxisNumbers[0]}/Position", string.Empty, "F1");
        }

        if (component.AnalogInputChannels.Count > 0)
        {
            string typeName = component.Type;
            // Vacuum is tested before Flow/Meter. A type containing both words gets kPa. For
            // example, channel 3 reading 101.6 gives path "Motion/AD/AD3" and text "102kPa".
            if (Contains(typeName, "Vacuum"))
            {
                return (ValueKind.Analog, $"Motion/AD/AD{component.AnalogInputChannels[0]}", "kPa", "F0");
            }

            if (Contains(typeName, "Flow") || Contains(typeName, "Meter"))
            {
                return (ValueKind.Analog, $"Motion/AD/AD{component.AnalogInputChannels[0]}", "slm", "F2");
            }

            return (ValueKind.Analog, $"Motion/AD/AD{component.AnalogInputChannels[0]}", string.Empty, "F1");
        }

        if (component.OutputPoints.Count > 0)
        {
            return (ValueKind.Output, $"Motion/DO/DO{component.OutputPoints[0]}", string.Empty, "F1");
        }

        if (component.InputPoints.Count > 0)
        {
            return (ValueKind.Input, $"Motion/DI/DI{component.InputPoints[0]}", string.Empty, "F1");
        }

        return (ValueKind.None, null, string.Empty, "F1");
    }

    /// <summary>
    /// The format always shows one decimal and a sign when the value is nonzero. For example, 12.34
    /// gives "+12.3", -5 gives "-5.0" and 0 gives "0.0". A value that cannot be read as a number
    /// gives an empty string, which makes HasValue false.
    /// </summary>
    private static string FormatAxis(object raw)
    {
        double? value = AsDouble(raw);
        if (value is null)
        {
            return string.Empty;
        }

        return value.Value.ToString("+0.0;-0.0;0.0", CultureInfo.InvariantCulture);
    }

    private string FormatAnalog(object raw)
    {
        double? value = AsDouble(raw);
        if (value is null)
        {
            return string.Empty;
        }

        return value.Value.ToString(_analogFormat, CultureInfo.InvariantCulture) + _analogUnit;
    }

    /// <summary>
    /// Strings are parsed with NumberStyles.Any under the invariant culture. Types not listed here,
    /// such as decimal, give null.
    /// </summary>
    private static double? AsDouble(object? v) => v switch
    {
        double d => d,
        float f => f,
        int i => i,
        long n => n,
        bool b => b ? 1 : 0,
        string s when double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out double result) => result,
        _ => null,
    };

    /// <summary>
    /// Strings count as true only as "1" or any casing of "true". Types not listed here, including
    /// float, count as false.
    /// </summary>
    private static bool AsBool(object? v) => v switch
    {
        bool b => b,
        int i => i != 0,
        long n => n != 0,
        double d => Math.Abs(d) > double.Epsilon,
        string s => s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase),
        _ => false,
    };

    private static bool Contains(string source, string keyword)
        => source.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0;
}
