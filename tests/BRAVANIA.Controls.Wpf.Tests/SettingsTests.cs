/*
 * Defines sample option classes marked with settings-page and config-path attributes, plus an
 * in-memory config service. It uses them to test the form validator, the load/save/reset flow of
 * the auto-settings view model, custom persistence, and Autofac registration. The view model reads
 * options through Bind, edits a separate working copy, and writes back through Update or a
 * supplied persist delegate. Registration reads the attributes to build a SettingViewDefinition
 * for the container.
 */
using System.ComponentModel.DataAnnotations;
using Autofac;
using BRAVANIA.Controls.Wpf.Settings;
using BRAVANIA.Core.Config;
using BRAVANIA.Plugin.SDK;
using BRAVANIA.Plugin.SDK.Settings;

namespace BRAVANIA.Controls.Wpf.Tests;

[SettingsPage("Settings.Motion", Order = 3, SectionId = "Machine")]
[ConfigPath("Machine.Motion")]
public class MotionOptions
{
    /// <summary>
    /// Each error message is chosen to be asserted verbatim by the tests.
    /// </summary>
    [Range(1, 100, ErrorMessage = "Speed 1-100")]
    public int Speed { get; set; } = 10;

    [Required(ErrorMessage = "Name required")]
    public string? Name { get; set; } = "axis";

    [MinLength(2, ErrorMessage = "Two points at least")]
    public List<int> Points { get; set; } = [1, 2];
}

[SettingsPage("Settings.Light", Localize = false)]
public class LightOptions
{
}

public class UnmarkedOptions
{
}

/// <summary>
/// Holds a single stored object. Bind returns it only when it is of the requested type, otherwise
/// null. Update counts its calls and replaces the stored object.
/// </summary>
internal sealed class FakeConfig : IMachineConfigService
{
    public object? Stored { get; set; }

    public int Updates { get; private set; }

    public T? Bind<T>() where T : class => Stored as T;

    public void Update<T>(T config) where T : class
    {
        Updates++;
        Stored = config;
    }
}

public class SettingsTests
{
    [Fact]
    public void Validator_gives_the_first_error_and_field_errors_skip_collections()
    {
        // Speed 0 breaks the range and the empty list breaks MinLength. Only Speed appears in the
        // per-field errors, which shows that collection properties are left out there. TryValidate
        // still reports Speed as the first error.
        var options = new MotionOptions { Speed = 0, Points = [] };

        Assert.False(SettingsFormValidator.TryValidate(options, out var firstError));
        Assert.Equal("Speed 1-100", firstError);
        Assert.Equal(new Dictionary<string, string> { ["Speed"] = "Speed 1-100" }, SettingsFormValidator.GetPropertyErrors(options));
        Assert.True(SettingsFormValidator.TryValidate(new MotionOptions(), out var none));
        Assert.Null(none);
    }

    [Fact]
    public void Load_works_on_a_deep_copy_and_save_writes_it_back_after_before_save()
    {
        var config = new FakeConfig { Stored = new MotionOptions { Speed = 20 } };
        // The beforeSave hook runs on the working copy just before it is written, so the saved
        // Name becomes "checked".
        var vm = new AutoSettingsViewModel<MotionOptions>(config, "Motion", localize: false, beforeSave: o => o.Name = "checked");
        vm.Load();

        vm.Working.Speed = 30;
        // The stored object keeps 20 after Working changes to 30, which proves Load edits a copy
        // and not the config's instance.
        Assert.Equal(20, ((MotionOptions)config.Stored!).Speed);

        vm.SaveCommand.Execute(null);

        Assert.Equal(1, config.Updates);
        var saved = (MotionOptions)config.Stored!;
        Assert.Equal((30, "checked"), (saved.Speed, saved.Name));
        Assert.Equal("设置已保存", vm.StatusMessage);
    }

    [Fact]
    public void Save_refuses_invalid_input_and_reset_reloads()
    {
        var stored = new MotionOptions();
        var config = new FakeConfig { Stored = stored };
        var vm = new AutoSettingsViewModel<MotionOptions>(config, "Motion", localize: false);
        vm.Load();
        // A Speed of 500 is outside 1-100, so the save is refused. Update is never called and the
        // stored object stays at 10.
        vm.Working.Speed = 500;

        vm.SaveCommand.Execute(null);

        Assert.Equal(0, config.Updates);
        Assert.Equal(10, stored.Speed);
        Assert.Equal("Speed 1-100", vm.StatusMessage);

        // Reset loads again from config, so the unsaved 500 is discarded and the stored value 10
        // returns.
        vm.ResetCommand.Execute(null);

        Assert.Equal(10, vm.Working.Speed);
    }

    [Fact]
    public void A_custom_persist_replaces_update_and_its_failure_is_reported()
    {
        var config = new FakeConfig();
        MotionOptions? persisted = null;
        // With customPersist set, saving hands Working itself to the delegate instead of calling
        // Update. A throwing delegate produces a status message made of a fixed prefix plus the
        // exception message.
        var vm = new AutoSettingsViewModel<MotionOptions>(config, "Motion", false, customPersist: o => { persisted = o; return Task.CompletedTask; });
        vm.Load();

        vm.SaveCommand.Execute(null);

        Assert.Same(vm.Working, persisted);
        Assert.Equal(0, config.Updates);

        var failing = new AutoSettingsViewModel<MotionOptions>(config, "Motion", false, customPersist: _ => throw new IOException("disk full"));
        failing.Load();
        failing.SaveCommand.Execute(null);

        Assert.Equal("设置保存失败：disk full", failing.StatusMessage);
    }

    [Fact]
    public void Registration_publishes_the_definition_by_config_path_or_type_name()
    {
        var builder = new ContainerBuilder();
        builder.RegisterAutoSettings<MotionOptions>();
        builder.RegisterAutoSettings<LightOptions>();

        var definitions = builder.Build().Resolve<IEnumerable<SettingViewDefinition>>().ToList();

        // SettingId is "AutoSettings." followed by the ConfigPath. LightOptions has no ConfigPath,
        // so its type name is used instead.
        var motion = definitions.Single(d => d.SettingId == "AutoSettings.Machine.Motion");
        Assert.Equal(("MotionOptions", "Settings.Motion", 3, "Machine"), (motion.SettingName, motion.NameKey, motion.Order, motion.SectionId));
        var light = definitions.Single(d => d.SettingId == "AutoSettings.LightOptions");
        // With Localize = false, the page key becomes the display name and NameKey is null.
        Assert.Equal(("Settings.Light", null), (light.SettingName, light.NameKey));
    }

    [Fact]
    public void Registration_refuses_a_class_without_a_settings_page()
    {
        // The check happens while registering, before Build is ever called.
        Assert.Throws<InvalidOperationException>(() => new ContainerBuilder().RegisterAutoSettings<UnmarkedOptions>());
    }
}
