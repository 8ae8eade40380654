/*
 * Holds an editable JSON copy of one configuration object for a settings form, and either writes
 * it back or reloads it on command. Load reads the object from IMachineConfigService and clones it
 * into Working. SaveAsync hands the optional beforeSave hook, the persist step and a validator to
 * SavePipeline, which reports its text through StatusMessage and the optional toast service. Until
 * Load is called, Working is a plain new T that has no link to stored values.
 */
namespace BRAVANIA.Controls.Wpf.Settings;

using BRAVANIA.Core.Config;
using BRAVANIA.Core.Abstractions;
using System;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Input;
using BRAVANIA.Controls.Wpf.Mvvm;
using BRAVANIA.Controls.Wpf.Localization;

/// <summary>
/// 自动设置页面的视图模型，绑定到 <see cref="SettingsForm"/>。
/// 提供 <c>Working</c> 属性、<c>SaveCommand</c> 和 <c>ResetCommand</c>。
/// </summary>
/// <typeparam name="T">配置类类型，须带 [SettingsPage] 特性</typeparam>
public sealed class AutoSettingsViewModel<T> : ObservableObject where T : class, new()
{
    private readonly IMachineConfigService _configService;
    private readonly IToastService? _toastService;
    private readonly Action<T>? _beforeSave;
    private readonly Func<T, Task>? _customPersist;
    private readonly bool _localize;
    private string _pageTitle;
    /// <summary>
    /// This default exists only so the form is never bound to null before the first Load.
    /// </summary>
    private T _working = new T();

    private string _statusMessage = Loc.T("Controls.SettingsReady", "准备就绪");

    /// <summary>
    /// 使用配置服务、页面标题与是否按本地化文本解析标题的显示文本创建自动设置视图模型。
    /// </summary>
    /// <param name="configService">提供加载与保存配置对象的机器配置服务。</param>
    /// <param name="pageTitle">设置页面标题；若启用本地化则作为回退标题使用。</param>
    /// <param name="localize">指示页面标题是否通过本地化资源解析。</param>
    /// <param name="toastService">用于操作成功或失败通知的可选提示服务。</param>
    /// <param name="beforeSave">在持久化前可应用于工作副本的可选保存前处理回调。</param>
    /// <param name="customPersist">可选的自定义保存委托；提供时覆盖默认的配置服务写入逻辑。</param>
    public AutoSettingsViewModel(IMachineConfigService configService, string pageTitle, bool localize, IToastService? toastService = null, Action<T>? beforeSave = null, Func<T, Task>? customPersist = null)
    {
        this._configService = configService;
        this._pageTitle = pageTitle;
        this._localize = localize;
        this._toastService = toastService;
        this._beforeSave = beforeSave;
        this._customPersist = customPersist;

        // Save goes through SavePipeline. Reset only calls Load again, which drops any unsaved
        // edits in the working copy.
        this.SaveCommand = new RelayCommand(async _ => await SaveAsync());
        this.ResetCommand = new RelayCommand(_ => Load());
    }

    /// <summary>工作副本 —— 绑在 SettingsForm 上，调用 Save 时写回配置</summary>
    public T Working
    {
        get => this._working;
        private set => this.SetProperty(ref this._working, value, nameof(this.Working));
    }

    /// <summary>页面标题，由自动发现器在注册时填入当前语言的本地化文本</summary>
    public string PageTitle
    {
        get => this._pageTitle;
        private set => this.SetProperty(ref this._pageTitle, value, nameof(this.PageTitle));
    }

    /// <summary>指示表单是否按本地化文本显示。</summary>
    public bool Localize => this._localize;

    /// <summary>当前状态提示文本。</summary>
    public string StatusMessage
    {
        get => this._statusMessage;
        private set => this.SetProperty(ref this._statusMessage, value, nameof(this.StatusMessage));
    }

    /// <summary>保存命令。</summary>
    public ICommand SaveCommand { get; }

    /// <summary>重置命令，重新加载当前配置。</summary>
    public ICommand ResetCommand { get; }

    /// <summary>按当前配置值加载表单。</summary>
    /// <remarks>从配置服务读取当前 <typeparamref name="T"/> 对象，替换工作副本并发布已加载状态消息。</remarks>
    public void Load()
    {
        // If the service binds nothing, the page edits defaults from new T instead of failing.
        var cfg = this._configService.Bind<T>() ?? new T();
        // Cloning keeps the form's edits off the service's object until a save calls Update or the
        // custom delegate.
        this.Working = DeepClone(cfg);
        this.StatusMessage = Loc.T("Controls.SettingsLoaded", "已加载当前配置");
    }

    /// <summary>验证工作副本后通过配置服务保存当前工作副本。</summary>
    private Task SaveAsync()
        => SavePipeline.RunAsync(async _ =>
        {
            // The hook changes the same Working instance that is then persisted, so anything it
            // sets is saved along with the user's edits.
            this._beforeSave?.Invoke(this.Working);
            if (this._customPersist != null)
            {
                // When a custom persist delegate is given, it fully replaces Update, and the
                // config service is not written by this method.
                await this._customPersist(this.Working);
                return;
            }

            this._configService.Update(this.Working);
        }, () => Loc.T("Controls.SettingsSaved", "设置已保存"), ex => string.Format(Loc.T("Controls.SettingsSaveFailedFormat", "设置保存失败：{0}"), ex.Message), () =>
        {
            // Gives null for a valid working copy, and otherwise gives the validator's message
            // text.
            if (SettingsFormValidator.TryValidate(this.Working, out var validationError))
            {
                return null;
            }

            return validationError;
        }, text => this.StatusMessage = text, this._toastService);

    /// <summary>
    /// 经 JSON 序列化深拷贝配置对象，得到与配置服务所持实例无关的工作副本。
    /// </summary>
    /// <returns>配置对象的深拷贝；反序列化得到 null 时返回新实例。</returns>
    private static T DeepClone(T source)
    {
        // The System.Text.Json round trip copies only the members that the serializer handles with
        // default options, such as public properties. Anything else comes back at its new-T
        // default.
        var json = JsonSerializer.Serialize(source);
        var clone = JsonSerializer.Deserialize<T>(json);
        return clone ?? new T();
    }
}
