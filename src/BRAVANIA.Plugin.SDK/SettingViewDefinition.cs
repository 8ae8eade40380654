using Autofac;

namespace BRAVANIA.Plugin.SDK;

/// <summary>A settings page that a plug-in offers to the host's settings screen.</summary>
public sealed class SettingViewDefinition
{
    public string SettingId { get; set; } = string.Empty;

    public string SettingName { get; set; } = string.Empty;

    public string? NameKey { get; set; }

    public string? Icon { get; set; }

    public int Order { get; set; }

    public string? SectionId { get; set; }

    public int MinOperationMode { get; set; }
}

public static class SettingViewRegistrationExtensions
{
    /// <summary>
    /// Registers a settings page: the host resolves every definition as
    /// <c>IEnumerable&lt;SettingViewDefinition&gt;</c> and creates a page's view with
    /// <c>ResolveNamed&lt;object&gt;(definition.SettingId)</c>.
    /// </summary>
    public static void RegisterSettingView(this ContainerBuilder builder, SettingViewDefinition definition, Func<IComponentContext, object> viewFactory)
    {
        builder.RegisterInstance(definition);
        builder.Register(viewFactory).Named<object>(definition.SettingId);
    }
}
