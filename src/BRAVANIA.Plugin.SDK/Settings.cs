namespace BRAVANIA.Plugin.SDK.Settings;

/// <summary>Marks an options class to be shown as an automatic settings page.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class SettingsPageAttribute(string nameKey) : Attribute
{
    public string NameKey { get; } = nameKey;

    /// <summary>Whether NameKey and the field texts are localisation keys.</summary>
    public bool Localize { get; set; } = true;

    public string? Icon { get; set; }

    public int Order { get; set; }

    public string? SectionId { get; set; }

    public int MinOperationMode { get; set; }
}

/// <summary>The values a string setting may take, shown as a drop-down list.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class SettingsOptionsAttribute(params string[] values) : Attribute
{
    public string[] Values { get; } = values;
}
