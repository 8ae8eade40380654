using CommunityToolkit.Mvvm.Input;
using BRAVANIA.Core.Abstractions;

namespace BRAVANIA.Controls.Wpf.Mvvm;

/// <summary>
/// 带权限支持的 ObservableObject 基类
/// 提供权限感知的命令支持
/// </summary>
public abstract class SecuredObservableObject : ObservableObject
{
    private readonly ISecurityService? _injectedSecurityService;
    private readonly ISecurityAuditService? _injectedAudit;
    private readonly IMessageDialogService? _injectedDialogService;

    /// <summary>
    /// Each cached value is fixed at first access. If an ambient resolver is set later, or returns
    /// null at that moment, this instance keeps null.
    /// </summary>
    private ISecurityService? _resolvedSecurityService;
    private ISecurityAuditService? _resolvedAudit;
    private IMessageDialogService? _resolvedDialogService;

    /// <summary>
    /// 宿主注入的回退解析器：构造期未注入 <see cref="ISecurityService"/> 时，
    /// 首次访问 <see cref="_securityService"/> 时通过该解析器回退解析。
    /// </summary>
    public static Func<ISecurityService?>? AmbientSecurityServiceResolver { get; set; }

    /// <summary>
    /// 宿主注入的回退解析器：语义同 <see cref="AmbientSecurityServiceResolver"/>，
    /// 首次访问 <see cref="_audit"/> 时通过该解析器回退解析。
    /// </summary>
    public static Func<ISecurityAuditService?>? AmbientAuditServiceResolver { get; set; }

    /// <summary>
    /// 宿主注入的回退解析器：语义同 <see cref="AmbientSecurityServiceResolver"/>，
    /// 首次访问 <see cref="_dialogService"/> 时通过该解析器回退解析。
    /// </summary>
    public static Func<IMessageDialogService?>? AmbientDialogServiceResolver { get; set; }

    /// <summary>
    /// 安全服务
    /// 首次访问时解析：注入实例优先，否则调用 <see cref="AmbientSecurityServiceResolver"/>
    /// </summary>
    protected ISecurityService? _securityService
    {
        // No lock is taken here. Two threads reading for the first time may both call the
        // resolver, and a null result is cached like any other value, so the resolver is not
        // retried.
        get { if (System.Threading.Volatile.Read(ref _securityServiceResolved) == 0) { _resolvedSecurityService = _injectedSecurityService ?? AmbientSecurityServiceResolver?.Invoke(); System.Threading.Volatile.Write(ref _securityServiceResolved, 1); } return _resolvedSecurityService; }
    }

    /// <summary>
    /// 审计服务
    /// 首次访问时解析：注入实例优先，否则调用 <see cref="AmbientAuditServiceResolver"/>
    /// </summary>
    protected ISecurityAuditService? _audit
    {
        // Same resolve-once rule as _securityService.
        get { if (System.Threading.Volatile.Read(ref _auditResolved) == 0) { _resolvedAudit = _injectedAudit ?? AmbientAuditServiceResolver?.Invoke(); System.Threading.Volatile.Write(ref _auditResolved, 1); } return _resolvedAudit; }
    }

    /// <summary>
    /// 模态对话框服务
    /// 首次访问时解析：注入实例优先，否则调用 <see cref="AmbientDialogServiceResolver"/>
    /// </summary>
    protected IMessageDialogService? _dialogService
    {
        // Same resolve-once rule as _securityService.
        get { if (System.Threading.Volatile.Read(ref _dialogServiceResolved) == 0) { _resolvedDialogService = _injectedDialogService ?? AmbientDialogServiceResolver?.Invoke(); System.Threading.Volatile.Write(ref _dialogServiceResolved, 1); } return _resolvedDialogService; }
    }

    // 解析标志在解析值写入之后才用 Volatile.Write 置位：构造线程与属性访问线程可能不同。
    private int _securityServiceResolved;
    private int _auditResolved;
    private int _dialogServiceResolved;

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="securityService">安全服务</param>
    /// <param name="auditService">审计服务（可选）</param>
    /// <param name="dialogService">模态对话框服务（可选）</param>
    /// <remarks>
    /// 参数在构造时赋值给私有字段 <c>_injectedSecurityService</c>/<c>_injectedAudit</c>/<c>_injectedDialogService</c>；
    /// 属性 <c>_securityService</c>/<c>_audit</c>/<c>_dialogService</c> 在首次访问时
    /// 才解析 —— 实参为 null 时取对应回退解析器的返回值。
    /// </remarks>
    protected SecuredObservableObject(
        ISecurityService securityService,
        ISecurityAuditService? auditService = null,
        IMessageDialogService? dialogService = null)
    {
        // The parameter is not null-checked. Passing null defers to AmbientSecurityServiceResolver
        // at first access.
        _injectedSecurityService = securityService;
        _injectedAudit = auditService;
        _injectedDialogService = dialogService;
    }

    /// <summary>
    /// 执行敏感操作前弹出"操作理由"对话框（解耦实现）。
    /// <para>
    /// 本方法不持有 <c>Plugin.Platform.Security.Wpf.Views.JustificationDialog</c> 的编译期强引用，
    /// 而是运行时在 <see cref="AppDomain.GetAssemblies"/> 中查找已载入的 <c>Plugin.Platform.Security</c>
    /// 程序集，定位该类型并通过反射弹出。
    /// </para>
    /// </summary>
    /// <param name="permissionCode">涉及的权限代码</param>
    /// <param name="commandName">操作/命令名称</param>
    /// <param name="justification">用户输入的理由（用户确认时赋值）</param>
    /// <returns>用户是否确认</returns>
    protected bool RequestJustification(string permissionCode, string commandName, out string? justification)
    {
        justification = null;

        try
        {
            // The match is on simple name and is case-sensitive. Only assemblies already loaded
            // are searched; nothing is loaded from here.
            var securityAssembly = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => string.Equals(a.GetName().Name, "Plugin.Platform.Security", StringComparison.Ordinal));
            if (securityAssembly == null) return false;   // 未载入安全插件 -> 无对话框可用

            // throwOnError: false turns a missing type into a plain "not confirmed" result.
            var dialogType = securityAssembly.GetType("Plugin.Platform.Security.Wpf.Views.JustificationDialog", throwOnError: false);
            if (dialogType == null) return false;

            // The dialog type needs a constructor taking (string, string). Otherwise
            // CreateInstance throws, which the catch below turns into false.
            var dialog = Activator.CreateInstance(dialogType, permissionCode, commandName);
            if (dialog == null) return false;

            // ShowDialog returns bool?. A boxed true matches "bool ok", while false or null count
            // as cancel.
            var result = dialogType.GetMethod("ShowDialog", Type.EmptyTypes)?.Invoke(dialog, null);
            if (result is bool ok && ok)
            {
                // Even on confirm, justification stays null if the property is missing or is not a
                // string.
                justification = dialogType.GetProperty("Justification")?.GetValue(dialog) as string;
                return true;
            }
        }
        catch
        {
            // 反射异常静默降级
        }
        // Every failure path ends here with justification null, the same result as a user cancel,
        // so callers cannot tell the two apart.
        return false;
    }

    /// <summary>
    /// 创建权限控制命令
    /// CanExecute 会自动包含权限检查
    /// </summary>
    /// <param name="code">权限代码</param>
    /// <param name="execute">执行方法</param>
    /// <param name="canExecute">自定义可执行条件（与权限检查组合）</param>
    /// <returns>权限控制的命令</returns>
    /// <exception cref="InvalidOperationException"><c>_securityService</c> 未解析时抛出</exception>
    /// <exception cref="ArgumentException"><paramref name="code"/> 为空时抛出</exception>
    /// <exception cref="ArgumentNullException"><paramref name="execute"/> 为 null 时抛出</exception>
    protected PermissionCommand CreatePermissionCommand(string code, Action execute, Func<bool>? canExecute = null)
    {
        // Resolving the service comes first, so a missing service is reported before any argument
        // error, even when code or execute is also invalid.
        var securityService = _securityService;
        if (securityService == null)
            throw new InvalidOperationException(
                $"无法创建 PermissionCommand({code})：{GetType().Name} 未注入 ISecurityService 且 AmbientSecurityServiceResolver 未设置。");
        if (string.IsNullOrEmpty(code))
            throw new ArgumentException("权限代码不能为空", nameof(code));
        if (execute == null)
            throw new ArgumentNullException(nameof(execute));

        return new PermissionCommand(securityService, code, execute, canExecute);
    }

    /// <summary>
    /// 创建异步权限控制命令
    /// CanExecute 会自动包含权限检查
    /// </summary>
    /// <param name="code">权限代码</param>
    /// <param name="execute">异步执行方法</param>
    /// <param name="canExecute">自定义可执行条件（与权限检查组合）</param>
    /// <returns>权限控制的异步命令</returns>
    /// <exception cref="InvalidOperationException"><c>_securityService</c> 未解析时抛出</exception>
    /// <exception cref="ArgumentException"><paramref name="code"/> 为空时抛出</exception>
    /// <exception cref="ArgumentNullException"><paramref name="execute"/> 为 null 时抛出</exception>
    protected AsyncPermissionCommand CreateAsyncPermissionCommand(string code, Func<Task> execute, Func<bool>? canExecute = null)
    {
        // Same check order as CreatePermissionCommand.
        var securityService = _securityService;
        if (securityService == null)
            throw new InvalidOperationException(
                $"无法创建 AsyncPermissionCommand({code})：{GetType().Name} 未注入 ISecurityService 且 AmbientSecurityServiceResolver 未设置。");
        if (string.IsNullOrEmpty(code))
            throw new ArgumentException("权限代码不能为空", nameof(code));
        if (execute == null)
            throw new ArgumentNullException(nameof(execute));

        return new AsyncPermissionCommand(securityService, code, execute, canExecute);
    }

    /// <summary>
    /// 刷新所有命令的可执行状态
    /// 在权限发生变化时调用，反射读取所有 <see cref="PermissionCommand"/>/<see cref="AsyncPermissionCommand"/>/<see cref="IRelayCommand"/> 属性，逐个通知可执行状态变更
    /// </summary>
    protected void RefreshAllCommands()
    {
        // 反射遍历所有实例属性
        var properties = GetType().GetProperties(
            System.Reflection.BindingFlags.Public |
            System.Reflection.BindingFlags.NonPublic |
            System.Reflection.BindingFlags.Instance);

        // NonPublic includes this class's protected properties. Reading _securityService, _audit
        // and _dialogService here triggers their one-time resolution, and every other getter also
        // runs for its side effects.
        foreach (var prop in properties)
        {
            // GetValue without index arguments throws on indexers, so they are skipped.
            var indexParameters = prop.GetIndexParameters();
            if (indexParameters.Length > 0) continue;  // 跳过索引器

            object? value;
            try { value = prop.GetValue(this); }
            catch { continue; }  // get 抛异常则跳过该属性

            // 权限命令优先，其余 IRelayCommand 走通用通知
            if (value is PermissionCommand permissionCmd)
                permissionCmd.RaiseCanExecuteChanged();
            else if (value is AsyncPermissionCommand asyncPermissionCmd)
                asyncPermissionCmd.RaiseCanExecuteChanged();
            else if (value is IRelayCommand relayCmd)
                relayCmd.NotifyCanExecuteChanged();
        }
    }
}
