namespace BRAVANIA.Core.Config;

/// <summary>Machine configuration store, handed in by the host.</summary>
public interface IMachineConfigService
{
    /// <summary>Returns the bound configuration section, or null when none is stored.</summary>
    T? Bind<T>() where T : class;

    void Update<T>(T config) where T : class;
}

/// <summary>Configuration section path of an options class.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class ConfigPathAttribute(string path) : Attribute
{
    public string Path { get; } = path;
}
