namespace BRAVANIA.Variable.Abstractions;

/// <summary>Runtime variables by path (for example <c>Motion/DO/DO3</c>), handed in by the host.</summary>
public interface IVariableService
{
    /// <summary>Returns the variable at the path, or null when there is none.</summary>
    IVariable? Get(string path);
}

public interface IVariable
{
    object? Value { get; }
}
