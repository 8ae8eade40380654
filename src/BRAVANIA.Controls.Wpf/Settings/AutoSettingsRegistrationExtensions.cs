/*
 * Turns a configuration class marked with SettingsPageAttribute into a registered settings page,
 * and builds that page's WPF layout in code. RegisterAutoSettings reads the attribute and the
 * config path to fill the page definition. It also supplies a factory that creates an
 * AutoSettingsViewModel, loads it, and wraps it in an AutoSettingsView. The view sets the view
 * model as its DataContext, so every binding path in BuildUi must match a property name on that
 * view model.
 */
namespace BRAVANIA.Controls.Wpf.Settings;

using Autofac;
using BRAVANIA.Core.Config;
using BRAVANIA.Plugin.SDK;
using BRAVANIA.Plugin.SDK.Settings;
using System;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BRAVANIA.Controls.Wpf.Localization;

/// <summary>
/// SDK 层扩展，自动将标有 <see cref="SettingsPageAttribute"/> 的配置类注册为对应的设置界面。
/// </summary>
public static class AutoSettingsRegistrationExtensions
{
    /// <summary>
    /// 自动注册带 <see cref="SettingsPageAttribute"/> 的配置类为设置页。
    /// </summary>
    /// <typeparam name="T">配置类类型，须标有 [SettingsPage]，可选 [ConfigPath]</typeparam>
    /// <param name="builder">Autofac 容器构建器</param>
    /// <param name="beforeSave">保存前应用于工作副本的可选回调。</param>
    /// <param name="customPersist">可选的自定义保存委托。</param>
    public static void RegisterAutoSettings<T>(this ContainerBuilder builder, Action<T>? beforeSave = null, Func<IComponentContext, T, Task>? customPersist = null)
        where T : class, new()
    {
        // Registration fails at once for a type without the attribute, so a missing page shows up
        // while the container is being built rather than when the page is first opened.
        var pageAttr = typeof(T).GetCustomAttribute<SettingsPageAttribute>() ?? throw new InvalidOperationException($"类型 {typeof(T).FullName} 缺少 [{nameof(SettingsPageAttribute)}]，无法自动注册设置页。");

        // The resolved path also makes up the SettingId. For example, a class named MotionOptions
        // without ConfigPath gets the id "AutoSettings.MotionOptions", so two classes that resolve
        // to the same path get the same id.
        var configSectionPath = ResolveConfigPath(typeof(T));

        // When Localize is true, the type name is the plain SettingName and the attribute's
        // NameKey is passed on for lookup. When it is false, NameKey is itself shown as the name
        // and no key is passed.
        builder.RegisterSettingView(
            new SettingViewDefinition
            {
                SettingId = $"AutoSettings.{configSectionPath}",
                SettingName = pageAttr.Localize ? typeof(T).Name : pageAttr.NameKey,
                NameKey = pageAttr.Localize ? pageAttr.NameKey : null,
                Icon = pageAttr.Icon,
                Order = pageAttr.Order,
                SectionId = pageAttr.SectionId,
                MinOperationMode = pageAttr.MinOperationMode
            },
            ctx =>
            {
                // This context is captured by the customPersist adapter below, so the caller's
                // delegate receives it together with the working copy on each save.
                var context = ctx.Resolve<IComponentContext>();
                var title = pageAttr.Localize ? Loc.T(pageAttr.NameKey, typeof(T).Name) : pageAttr.NameKey;
                // The toast service is optional and may be null. customPersist is narrowed to a
                // Func<T, Task> here, so the view model never sees the container.
                var vm = new AutoSettingsViewModel<T>(ctx.Resolve<IMachineConfigService>(), title, pageAttr.Localize, ctx.ResolveOptional<BRAVANIA.Core.Abstractions.IToastService>(), beforeSave, customPersist is null ? null : options => customPersist(context, options));
                // Load runs before the view is built, so the form's first binding already shows
                // the stored values rather than a blank new T.
                vm.Load();
                return new AutoSettingsView(vm);
            });
    }

    /// <summary>
    /// Falls back to the type name in several cases: no ConfigPath attribute, no readable Path
    /// property, a non-string value, or a value that is empty or only whitespace. For example, Path
    /// = "  " yields the type name.
    /// </summary>
    private static string ResolveConfigPath(Type optionsType)
    {
        var configPathAttr = optionsType.GetCustomAttribute<ConfigPathAttribute>();
        if (configPathAttr is null)
        {
            return optionsType.Name;
        }

        var pathProp = configPathAttr.GetType().GetProperty("Path");
        var path = pathProp?.GetValue(configPathAttr) as string;
        return path is not null && !string.IsNullOrWhiteSpace(path) ? path : optionsType.Name;
    }
}

/// <summary>
/// 自动发现的设置视图 —— 在代码中构建界面，按 ViewModel 数据绑定渲染。
/// 复用已有 <see cref="SettingsForm"/> 控件，避免重复声明字段。
/// </summary>
public sealed class AutoSettingsView : ThemedUserControl
{
    /// <summary>
    /// 使用绑定到自动设置视图模型的页面 UI 创建控件。
    /// </summary>
    /// <param name="viewModel">承载设置表单状态与命令的自动设置视图模型。</param>
    /// <remarks>该控件会将主题背景应用到当前页面，并构建包含页面标题、配置表单、提示文案与保存/重置按钮的完整内容树。</remarks>
    public AutoSettingsView(object viewModel)
    {
        this.DataContext = viewModel;

        // FindResource is a one-time lookup that throws if the key is missing. Unlike the
        // SetResourceReference calls below, it does not follow later theme changes.
        this.Background = (Brush?)FindResource("Brush.Bg.Page");

        // 使用 SettingsForm 控件构建内容
        this.BuildUi();
    }

    private void BuildUi()
    {
        var root = new Grid
        {
            Margin = new Thickness(24),
        };
        // The four rows hold, in order, the title, the form, the status text and the buttons. Only
        // the form row is star-sized, so it takes all the height left over.
        root.RowDefinitions.Add(new() { Height = GridLength.Auto });
        root.RowDefinitions.Add(new() { Height = new GridLength(1.0, GridUnitType.Star) });
        root.RowDefinitions.Add(new() { Height = GridLength.Auto });
        root.RowDefinitions.Add(new() { Height = GridLength.Auto });

        var title = new TextBlock
        {
            FontSize = 22,
            FontWeight = FontWeights.Bold,
            Margin = new Thickness(0, 0, 0, 16)
        };
        title.SetResourceReference(TextBlock.ForegroundProperty, "Brush.Text.Primary");
        title.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("PageTitle"));
        Grid.SetRow(title, 0);

        var form = new SettingsForm();
        // Load and Reset replace Working with a fresh clone, and this binding then hands the new
        // object to the form.
        form.SetBinding(SettingsForm.SelectedObjectProperty, new System.Windows.Data.Binding("Working"));
        form.SetBinding(SettingsForm.LocalizeProperty, new System.Windows.Data.Binding("Localize"));
        Grid.SetRow(form, 1);

        var status = new TextBlock
        {
            Margin = new Thickness(0, 12, 0, 8)
        };
        status.SetResourceReference(TextBlock.ForegroundProperty, "Brush.Text.Secondary");
        status.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("StatusMessage"));
        Grid.SetRow(status, 2);

        var buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal
        };

        var saveBtn = new Button
        {
            Content = Loc.T("Controls.BtnSaveSettings", "保存"),
            Padding = new Thickness(16, 6, 16, 6),
            Margin = new Thickness(0, 0, 8, 0)
        };
        saveBtn.SetBinding(Button.CommandProperty, new System.Windows.Data.Binding("SaveCommand"));

        var resetBtn = new Button
        {
            Content = Loc.T("Controls.BtnResetSettings", "重置"),
            Padding = new Thickness(16, 6, 16, 6)
        };
        resetBtn.SetBinding(Button.CommandProperty, new System.Windows.Data.Binding("ResetCommand"));

        buttons.Children.Add(saveBtn);
        buttons.Children.Add(resetBtn);
        Grid.SetRow(buttons, 3);

        root.Children.Add(title);
        root.Children.Add(form);
        root.Children.Add(status);
        root.Children.Add(buttons);

        // The children are placed by their Grid.Row values, so the order in which they are added
        // does not affect the layout.
        this.Content = root;
    }
}
