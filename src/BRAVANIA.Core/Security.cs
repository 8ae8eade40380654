namespace BRAVANIA.Core.Security;

/// <summary>Marks a command that deliberately has no permission check, with the reason.</summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class NoPermissionAttribute(string reason) : Attribute
{
    public string Reason { get; } = reason;
}
