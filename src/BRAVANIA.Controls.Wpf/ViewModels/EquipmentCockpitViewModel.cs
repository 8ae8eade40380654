/*
 * Builds a WPF-bindable snapshot of the current equipment: its name, state, station cards, OEE and
 * production figures, active alarms, recipes and live component values, and exposes
 * emergency-stop, reset and recipe-switch commands. The constructor reads each optional service
 * once, subscribes to the event bus for runtime, OEE, alarm and recipe events, and starts two
 * dispatcher timers (alarms every 2 s, component values every 500 ms) when the matching service
 * exists. Handlers that may be called off the UI thread hop onto the captured dispatcher with
 * BeginInvoke before they touch bound properties or collections. SetActive pauses and resumes
 * polling and catches up on refreshes that were skipped while inactive, and Dispose ends every
 * subscription and timer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Input;
using BRAVANIA.Controls.Wpf.Mvvm;
using BRAVANIA.Core.Abstractions;
using BRAVANIA.Core.Events;
using BRAVANIA.Core.Models;
using BRAVANIA.Core.Security;
using BRAVANIA.Equipment.Abstractions;
using BRAVANIA.Equipment.Events;
using BRAVANIA.Equipment.States;
using BRAVANIA.Flow.Abstractions;
using BRAVANIA.Recipe.Abstractions;
using BRAVANIA.Recipe.Events;
using BRAVANIA.Variable.Abstractions;
using BRAVANIA.Controls.Wpf.Localization;

namespace BRAVANIA.Controls.Wpf.ViewModels;

/// <summary>
/// 设备监控面板 ViewModel。
/// <para>
/// 职责：将「全局设备服务 + 监控接口」聚合为供 EquipmentCockpitView 单一绑定的状态集合：
/// <list type="bullet">
/// <item>订阅 <see cref="IEquipmentService"/> 全局设备上下文，按需构建只读 <see cref="StationCardViewModel"/> 集合；</item>
/// <item>订阅 <see cref="IOeeService"/> 数据变更，聚合刷新 KPI（OEE / 三桶计数 / 运行时长）；</item>
/// <item>订阅 <see cref="IAlarmService"/> 告警事件，刷新活动报警计数与 Top5 列表；</item>
/// <item>订阅 <see cref="IRecipeService"/>，聚合显示当前配方名称。</item>
/// <item>执行<b>急停</b> / <b>Reset</b> 命令（急停需二次确认）。</item>
/// </list>
/// </para>
/// </summary>
public sealed partial class EquipmentCockpitViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Only the equipment service is required. Each optional service that is null turns off its
    /// feature: no OEE figures, no alarm list, no recipe selector, no live component values.
    /// </summary>
    private readonly IEquipmentService _equipmentService;
    private readonly IFlowOrchestrationService? _flowOrchestration;
    private readonly IMessageDialogService? _messageDialogService;
    private readonly IToastService? _toastService;
    private readonly ILogService? _logger;
    private readonly IOeeService? _oeeService;
    private readonly IAlarmService? _alarmService;
    private readonly IRecipeService? _recipeService;
    private readonly IVariableService? _variableService;
    /// <summary>
    /// Captured once in the constructor. It is null when no WPF Application exists, and then every
    /// handler runs directly on whatever thread raised the event.
    /// </summary>
    private readonly Dispatcher? _dispatcher;
    /// <summary>
    /// Each timer is created only when its backing service (alarms or variables) was injected, so
    /// either one may be null for the object's whole lifetime.
    /// </summary>
    private readonly DispatcherTimer? _alarmPollTimer;
    private readonly DispatcherTimer? _valuePollTimer;

    /// <summary>
    /// A subscription stays null when no event bus was passed or when its service is missing.
    /// Dispose relies on the null-conditional calls for this.
    /// </summary>
    private readonly IDisposable? _oeeSubscription;
    private readonly IDisposable? _recipeSubscription;
    private readonly IDisposable? _runtimeSubscription;
    private readonly IDisposable? _alarmTriggeredSubscription;
    private readonly IDisposable? _alarmClearedSubscription;
    private readonly IDisposable? _alarmChangedSubscription;

    private const string ValuePlaceholder = "--";

    private EquipmentState _equipmentState;
    private string _equipmentName = string.Empty;
    private string _oeeValueText = ValuePlaceholder;
    private string _oeeSplitText = string.Empty;
    private string _productionTotalText = ValuePlaceholder;
    private string _productionGoodText = "0";
    private string _productionDefectText = "0";
    private string _yieldText = ValuePlaceholder;
    private string _uphText = ValuePlaceholder;
    private string _avgCycleText = ValuePlaceholder;
    private string _runTimeText = "--:--:--";
    private int _activeAlarmCount;
    private string _activeAlarmText = string.Empty;
    private bool _hasActiveAlarms;
    private string _safetyLoopText = string.Empty;
    private bool _safetyLoopOk = true;
    private string? _currentRecipeName;
    private string? _selectedRecipeName;
    private bool _hasOee;
    private bool _hasAlarmSource;
    private bool _disposed;
    /// <summary>
    /// Starts true so that the refreshes run in the constructor happen. SetActive(false) makes the
    /// event handlers and poll ticks return early.
    /// </summary>
    private bool _isActive = true;
    /// <summary>
    /// These flags let only the first failure in a run of consecutive failures be logged. The next
    /// successful refresh resets them.
    /// </summary>
    private bool _alarmRefreshFailing;
    private bool _componentValueRefreshFailing;

    public EquipmentCockpitViewModel(
        IEquipmentService equipmentService,
        IFlowOrchestrationService? flowOrchestration = null,
        IMessageDialogService? messageDialogService = null,
        IToastService? toastService = null,
        ILogService? logger = null,
        IOeeService? oeeService = null,
        IAlarmService? alarmService = null,
        IRecipeService? recipeService = null,
        IVariableService? variableService = null,
        ISDMEventBus? eventBus = null)
    {
        // This is the only argument that is validated. Every other dependency is allowed to be
        // null.
        _equipmentService = equipmentService ?? throw new ArgumentNullException(nameof(equipmentService));
        _flowOrchestration = flowOrchestration;
        _messageDialogService = messageDialogService;
        _toastService = toastService;
        _logger = logger;
        _oeeService = oeeService;
        _alarmService = alarmService;
        _recipeService = recipeService;
        _variableService = variableService;
        _dispatcher = Application.Current?.Dispatcher;

        Stations = new ObservableCollection<StationCardViewModel>();
        TopAlarms = new ObservableCollection<CockpitAlarmItemViewModel>();
        RecipeNames = new ObservableCollection<string>();
        // Both flags are fixed here from whether the service was injected, and they never change
        // afterwards.
        _hasOee = _oeeService != null;
        _hasAlarmSource = _alarmService != null;

        // Fills Stations, EquipmentName and EquipmentState from the current equipment before any
        // subscription exists, so the view has data on first bind.
        RebuildFromCurrent();
        // Called explicitly because the EquipmentState setter only updates the safety loop when
        // the value changes. If the current state equals the enum default, SafetyLoopText would
        // otherwise stay empty.
        UpdateSafetyLoop();

        // The handler routes through OnRuntimeChanged, which marshals to the UI thread. The event
        // payload is ignored and the equipment is re-read from the service.
        _runtimeSubscription = eventBus?.Subscribe<EquipmentRuntimeChangedEvent>(_ => OnRuntimeChanged(this, EventArgs.Empty));

        // OEE 数据变更（事件总线）
        if (_oeeService != null)
        {
            _oeeSubscription = eventBus?.Subscribe<OeeDataChangedEvent>(_ => OnOeeChanged());
            // Seeds the KPI texts right away instead of waiting for the first OEE event.
            RefreshOeeKpis();
        }

        // 活跃告警变化事件（已产生 / 清除 / 状态变更）+ 2s 周期轮询
        if (_alarmService != null)
        {
            // Triggered and cleared events whose Alarm is null are dropped. All three alarm events
            // end in the same full re-read of the active alarms.
            _alarmTriggeredSubscription = eventBus?.Subscribe<AlarmTriggeredEvent>(e => { if (e.Alarm != null) OnAlarmEvent(e.Alarm); });
            _alarmClearedSubscription = eventBus?.Subscribe<AlarmClearedEvent>(e => { if (e.Alarm != null) OnAlarmEvent(e.Alarm); });
            _alarmChangedSubscription = eventBus?.Subscribe<AlarmChangedEvent>(e => OnAlarmChangedEvent(e.Args));
            RefreshAlarms();
            // Background priority lets rendering and input run before the ticks. If no Application
            // dispatcher was captured, the timer binds to the constructing thread's dispatcher.
            _alarmPollTimer = new DispatcherTimer(DispatcherPriority.Background, _dispatcher ?? Dispatcher.CurrentDispatcher)
            {
                Interval = TimeSpan.FromSeconds(2),
            };
            // Polling covers alarm changes that arrive without a bus event, including the case
            // where the event bus is null.
            _alarmPollTimer.Tick += (_, _) => RefreshAlarms();
            _alarmPollTimer.Start();
        }

        // 配方服务
        if (_recipeService != null)
        {
            _recipeSubscription = eventBus?.Subscribe<RecipeChangedEvent>(e => OnRecipeChanged(e.RecipeName));
            // Loads the recipe list and the current recipe once; later changes arrive through
            // RecipeChangedEvent.
            InitializeRecipes();
        }

        // 部件实时值轮询
        if (_variableService != null)
        {
            // Component values have no event source here, so they are only refreshed by this poll.
            _valuePollTimer = new DispatcherTimer(DispatcherPriority.Background, _dispatcher ?? Dispatcher.CurrentDispatcher)
            {
                Interval = TimeSpan.FromMilliseconds(500),
            };
            _valuePollTimer.Tick += (_, _) => RefreshComponentValues();
            _valuePollTimer.Start();
            // Refreshes once immediately so values appear before the first 500 ms tick.
            RefreshComponentValues();
        }
    }

    /// <summary>站工位卡片列表；只在设备结构发生变化时重建。</summary>
    public ObservableCollection<StationCardViewModel> Stations { get; }

    /// <summary>顶部活跃报警列表（Top5，按级别 / 时间排序）。</summary>
    public ObservableCollection<CockpitAlarmItemViewModel> TopAlarms { get; }

    /// <summary>当前设备名；未加载时为「(未加载)」。</summary>
    public string EquipmentName
    {
        get => _equipmentName;
        private set => SetProperty(ref _equipmentName, value);
    }

    /// <summary>当前设备状态。</summary>
    public EquipmentState EquipmentState
    {
        get => _equipmentState;
        private set
        {
            // SetProperty returns false when the value is unchanged, so the dependent
            // notifications, the safety-loop update and the recipe-guard re-evaluation run only on
            // a real state change.
            if (SetProperty(ref _equipmentState, value))
            {
                OnPropertyChanged(nameof(EquipmentStateText));
                UpdateSafetyLoop();
                NotifyRecipeSwitchable();
            }
        }
    }

    /// <summary>当前设备状态文本。</summary>
    public string EquipmentStateText => _equipmentState.ToString();

    /// <summary>运行总时长文本（HH:mm:ss）；由 OEE 服务数据变更时刷新。</summary>
    public string RunTimeText
    {
        get => _runTimeText;
        private set => SetProperty(ref _runTimeText, value);
    }

    /// <summary>当前活跃报警数量。</summary>
    public int ActiveAlarmCount
    {
        get => _activeAlarmCount;
        private set => SetProperty(ref _activeAlarmCount, value);
    }

    /// <summary>活跃报警摘要文本（顶栏只读摘要）。</summary>
    public string ActiveAlarmText
    {
        get => _activeAlarmText;
        private set => SetProperty(ref _activeAlarmText, value);
    }

    /// <summary>是否存在活跃报警。</summary>
    public bool HasActiveAlarms
    {
        get => _hasActiveAlarms;
        private set => SetProperty(ref _hasActiveAlarms, value);
    }

    /// <summary>安全回路状态文本。</summary>
    public string SafetyLoopText
    {
        get => _safetyLoopText;
        private set => SetProperty(ref _safetyLoopText, value);
    }

    /// <summary>安全回路是否正常。</summary>
    public bool SafetyLoopOk
    {
        get => _safetyLoopOk;
        private set => SetProperty(ref _safetyLoopOk, value);
    }

    /// <summary>OEE 总值；无数据时为「--」。</summary>
    public string OeeValueText
    {
        get => _oeeValueText;
        private set => SetProperty(ref _oeeValueText, value);
    }

    /// <summary>OEE 三因子分解摘要。</summary>
    public string OeeSplitText
    {
        get => _oeeSplitText;
        private set => SetProperty(ref _oeeSplitText, value);
    }

    /// <summary>累计总数；无数据时为「--」。</summary>
    public string ProductionTotalText
    {
        get => _productionTotalText;
        private set => SetProperty(ref _productionTotalText, value);
    }

    /// <summary>OK 总数。</summary>
    public string ProductionGoodText
    {
        get => _productionGoodText;
        private set => SetProperty(ref _productionGoodText, value);
    }

    /// <summary>NG 总数。</summary>
    public string ProductionDefectText
    {
        get => _productionDefectText;
        private set => SetProperty(ref _productionDefectText, value);
    }

    /// <summary>良率（OEE 质量因子）；无数据时为「--」。</summary>
    public string YieldText
    {
        get => _yieldText;
        private set => SetProperty(ref _yieldText, value);
    }

    /// <summary>UPH（小时产量）；无数据时为「--」。</summary>
    public string UphText
    {
        get => _uphText;
        private set => SetProperty(ref _uphText, value);
    }

    /// <summary>平均节拍（秒）；无数据时为「--」。</summary>
    public string AvgCycleText
    {
        get => _avgCycleText;
        private set => SetProperty(ref _avgCycleText, value);
    }

    /// <summary>可选配方列表。</summary>
    public ObservableCollection<string> RecipeNames { get; }

    /// <summary>是否已接入配方服务。</summary>
    public bool HasRecipe => _recipeService != null;

    /// <summary>当前运行中的配方名称。</summary>
    public string CurrentRecipeName
        => string.IsNullOrEmpty(_currentRecipeName)
            ? Loc.T("Controls.EquipmentCockpit.RecipeNone", "(未选择配方)")
            : _currentRecipeName!;

    /// <summary>下拉绑定的目标配方名称（与 CurrentRecipeName 解耦以驱动 CanSwitchRecipe）。</summary>
    public string? SelectedRecipeName
    {
        get => _selectedRecipeName;
        set
        {
            // A new selection re-evaluates CanSwitchRecipe and the command's CanExecute, because
            // the guard compares the selected recipe with the current one.
            if (SetProperty(ref _selectedRecipeName, value))
                NotifyRecipeSwitchable();
        }
    }

    /// <summary>
    /// 是否可切换配方：
    /// 已接入配方服务 + 目标配方有效 + 与当前不同 + 当前状态允许切换。
    /// </summary>
    public bool CanSwitchRecipe
        => _recipeService != null
           && !string.IsNullOrEmpty(_selectedRecipeName)
           && !string.Equals(_selectedRecipeName, _currentRecipeName, StringComparison.Ordinal)
           && IsRecipeSwitchableState;

    /// <summary>配方切换允许的设备状态守卫。</summary>
    private bool IsRecipeSwitchableState
        => _equipmentState is EquipmentState.Idle
           or EquipmentState.SafetyOnBeforeNextTest;

    /// <summary>
    /// Fixed by the constructor from whether an OEE service was injected.
    /// </summary>
    public bool HasOee
    {
        get => _hasOee;
        private set => SetProperty(ref _hasOee, value);
    }

    public bool HasAlarmSource
    {
        get => _hasAlarmSource;
        private set => SetProperty(ref _hasAlarmSource, value);
    }

    /// <summary>按当前设备重建站工位卡片列表。</summary>
    private void RebuildFromCurrent()
    {
        // Any exception from the Current getter is logged and treated like having no equipment,
        // which yields the unloaded name and an empty station list.
        IEquipment? current;
        try { current = _equipmentService.Current; }
        catch (System.Exception ex)
        {
            _logger?.Warn($"[EquipmentCockpit] 读取 IEquipmentService.Current 失败：{ex.Message}");
            current = null;
        }

        // Old cards are disposed before the list is cleared so that no discarded card keeps its
        // resources.
        DisposeStations();
        Stations.Clear();

        if (current == null)
        {
            // With no equipment the state is forced to Idle. That also makes the safety loop show
            // normal and leaves recipe switching allowed.
            EquipmentName = Loc.T("Controls.EquipmentCockpit.EquipmentNameUnloaded", "(未加载)");
            EquipmentState = EquipmentState.Idle;
            return;
        }

        EquipmentName = current.Name;
        EquipmentState = current.StateMachine.CurrentState;
        // The second constructor argument is i + 1, so the first station receives 1.
        for (var i = 0; i < current.Stations.Count; i++)
        {
            Stations.Add(new StationCardViewModel(current.Stations[i], i + 1));
        }
    }

    /// <summary>来自领域层的设备状态/运行时变更通知（经 EventBus）。</summary>
    private void OnRuntimeChanged(object? sender, System.EventArgs e)
    {
        // Events that arrive after Dispose are ignored before any thread hop.
        if (_disposed)
            return;

        // CheckAccess is false on a non-UI thread. BeginInvoke then queues the work without
        // blocking the publisher, so HandleRuntimeChanged re-checks _disposed and _isActive when
        // it runs.
        if (_dispatcher != null && !_dispatcher.CheckAccess())
        {
            _dispatcher.BeginInvoke(new Action(HandleRuntimeChanged));
            return;
        }

        HandleRuntimeChanged();
    }

    /// <summary>
    /// Either updates the state in place or rebuilds the whole card list, depending on whether the
    /// equipment's structure still matches.
    /// </summary>
    private void HandleRuntimeChanged()
    {
        // 面板停用时不处理刷新；重新激活时由 SetActive 补一次刷新。
        if (_disposed || !_isActive)
            return;

        // 状态变更只原地刷新；设备替换 / 结构变化才重建。
        IEquipment? current;
        // Unlike RebuildFromCurrent, a failure here keeps the existing cards rather than clearing
        // them.
        try { current = _equipmentService.Current; }
        catch (System.Exception ex)
        {
            _logger?.Debug($"[EquipmentCockpit] 刷新时读取 Current 失败：{ex.Message}");
            return;
        }

        if (current == null)
            return;

        // The conditions short-circuit, so StationsMatch is called only when both counts are equal
        // and its indexing stays in range. For example, stations A,B showing and the equipment now
        // reporting A,C gives equal counts, a mismatch at index 1, and a rebuild.
        if (!string.Equals(EquipmentName, current.Name, StringComparison.Ordinal)
            || Stations.Count != current.Stations.Count
            || !StationsMatch(current.Stations))
        {
            RebuildFromCurrent();
            return;
        }

        // Same name and same station IDs in the same order: only the state changes, and the
        // existing cards stay as they are.
        EquipmentState = current.StateMachine.CurrentState;
    }

    /// <summary>按工位 ID 对比设备结构，快速判定是否需要重建。</summary>
    private bool StationsMatch(IReadOnlyList<IStation> stations)
    {
        // Assumes the caller has already checked that Stations has the same count; it compares IDs
        // position by position with ordinal comparison.
        for (var i = 0; i < stations.Count; i++)
        {
            if (!string.Equals(Stations[i].Id, stations[i].Id, StringComparison.Ordinal))
                return false;
        }
        return true;
    }

    /// <summary>OEE 数据变更通知；内部按需 BeginInvoke 到 UI 线程再聚合刷新。</summary>
    private void OnOeeChanged()
    {
        // Skips both the UI hop and the refresh while disposed or inactive. SetActive(true)
        // refreshes the KPIs again.
        if (_disposed || !_isActive)
            return;

        if (_dispatcher != null && !_dispatcher.CheckAccess())
        {
            _dispatcher.BeginInvoke(new Action(RefreshOeeKpis));
            return;
        }

        RefreshOeeKpis();
    }

    /// <summary>
    /// Recomputes every KPI text from the OEE service's current values. It does nothing when no OEE
    /// service is injected.
    /// </summary>
    private void RefreshOeeKpis()
    {
        if (_oeeService == null)
            return;

        // The four counters are read once into locals so that UPH and average cycle are both
        // derived from the same snapshot.
        var runSec = _oeeService.RunTimeSec;
        var total = _oeeService.TotalCount;
        var good = _oeeService.GoodCount;
        var defect = _oeeService.DefectCount;

        RunTimeText = FormatDuration(runSec);
        OeeValueText = _oeeService.OeeValue.ToString("F1");
        OeeSplitText = string.Format(Loc.T("Controls.EquipmentCockpit.OeeSplitFormat", "稼动 {0:F1} · 性能 {1:F1} · 质量 {2:F1}"),
            _oeeService.Availability, _oeeService.Performance, _oeeService.Quality);
        // N0 adds group separators with no decimals, so 12345 shows as 12,345 under an English
        // culture.
        ProductionTotalText = total.ToString("N0");
        ProductionGoodText = good.ToString("N0");
        ProductionDefectText = defect.ToString("N0");
        YieldText = _oeeService.Quality.ToString("F2");

        // UPH / 平均节拍由本 VM 聚合：
        // UPH = TotalCount / (RunTimeSec / 3600)；
        // 平均节拍 = RunTimeSec / TotalCount。
        UphText = runSec > 1.0 ? (total / (runSec / 3600.0)).ToString("F0") : ValuePlaceholder;
        // For example, 7200 s and 240 parts give UPH 240 / 2 = 120 and an average cycle of 7200 /
        // 240 = 30.0. With zero parts the average shows "--", and UPH shows "--" until more than
        // one second of run time exists.
        AvgCycleText = total > 0 ? (runSec / total).ToString("F1") : ValuePlaceholder;
    }

    /// <summary>
    /// Negative or NaN input is clamped to 0. Hours are not wrapped into days, so 90000 s formats
    /// as 25:00:00.
    /// </summary>
    private static string FormatDuration(double seconds)
    {
        if (seconds < 0 || double.IsNaN(seconds))
            seconds = 0;
        var ts = TimeSpan.FromSeconds(seconds);
        // 单一格式，不切日模式——长时间运行直接显示累计小时
        return $"{(int)ts.TotalHours:D2}:{ts.Minutes:D2}:{ts.Seconds:D2}";
    }

    /// <summary>
    /// 安全回路状态：由 EquipmentState 推导——急停态 → 异常，其余状态 → 正常。
    /// </summary>
    private void UpdateSafetyLoop()
    {
        // Only the EmergencyStop state counts as a fault. Every other state, including the Idle
        // used when nothing is loaded, counts as normal.
        var ok = _equipmentState != EquipmentState.EmergencyStop;
        SafetyLoopOk = ok;
        SafetyLoopText = ok
            ? Loc.T("Controls.EquipmentCockpit.SafetyLoopNormal", "正常")
            : Loc.T("Controls.EquipmentCockpit.SafetyLoopFault", "异常");
    }

    /// <summary>
    /// Writes the backing fields directly instead of going through the SelectedRecipeName setter,
    /// then raises every notification once. If GetRecipeNames throws partway, the names added so
    /// far remain in the list.
    /// </summary>
    private void InitializeRecipes()
    {
        try
        {
            RecipeNames.Clear();
            foreach (var name in _recipeService!.GetRecipeNames())
                RecipeNames.Add(name);

            // Current and selected start out equal, so CanSwitchRecipe stays false until the user
            // picks a different recipe.
            _currentRecipeName = _recipeService.CurrentRecipeName;
            _selectedRecipeName = _currentRecipeName;
            OnPropertyChanged(nameof(CurrentRecipeName));
            OnPropertyChanged(nameof(SelectedRecipeName));
            NotifyRecipeSwitchable();
        }
        catch (System.Exception ex)
        {
            _logger?.Debug($"[EquipmentCockpit] 初始化配方列表失败：{ex.Message}");
        }
    }

    /// <summary>
    /// Unlike the OEE and alarm paths, this one does not check _isActive, so recipe changes are
    /// applied even while the panel is hidden.
    /// </summary>
    private void OnRecipeChanged(string newRecipeName)
    {
        if (_disposed)
            return;

        if (_dispatcher != null && !_dispatcher.CheckAccess())
        {
            _dispatcher.BeginInvoke(new Action(() => ApplyRecipeChanged(newRecipeName)));
            return;
        }

        ApplyRecipeChanged(newRecipeName);
    }

    /// <summary>
    /// The selection is reset to the newly active recipe, so any pending choice in the dropdown is
    /// discarded and the switch command becomes disabled.
    /// </summary>
    private void ApplyRecipeChanged(string newRecipeName)
    {
        _currentRecipeName = newRecipeName;
        _selectedRecipeName = newRecipeName;
        OnPropertyChanged(nameof(CurrentRecipeName));
        OnPropertyChanged(nameof(SelectedRecipeName));
        NotifyRecipeSwitchable();
    }

    /// <summary>
    /// SwitchRecipeCommand is generated from SwitchRecipeAsync by the RelayCommand attribute. Its
    /// CanExecute is not re-queried on its own, so every input to CanSwitchRecipe must call this
    /// method.
    /// </summary>
    private void NotifyRecipeSwitchable()
    {
        OnPropertyChanged(nameof(CanSwitchRecipe));
        SwitchRecipeCommand.NotifyCanExecuteChanged();
    }

    /// <summary>切换配方命令。</summary>
    [RelayCommand(CanExecute = nameof(CanSwitchRecipe))]
    private async Task SwitchRecipeAsync()
    {
        // Repeats the basic checks because Execute can be invoked directly, bypassing CanExecute.
        if (_recipeService == null || string.IsNullOrEmpty(_selectedRecipeName))
            return;

        // The target is captured before the await, so the log and toast name the recipe that was
        // requested even if the selection changes meanwhile.
        var target = _selectedRecipeName;
        try
        {
            // ConfigureAwait(true) resumes on the captured context, which is normally the UI
            // thread that ran the command, before the toast is shown.
            var ok = await _recipeService.SwitchRecipeAsync(target).ConfigureAwait(true);
            // A false result gives a warning toast. A thrown exception gives an error toast and a
            // log entry.
            if (ok)
            {
                _logger?.Info($"[EquipmentCockpit] 已切换配方：{target}");
                _toastService?.Show(string.Format(Loc.T("Controls.EquipmentCockpit.RecipeSwitchedFormat", "已切换配方：{0}"), target), ToastLevel.Information, 3000);
            }
            else
            {
                _toastService?.Show(string.Format(Loc.T("Controls.EquipmentCockpit.RecipeSwitchFailedFormat", "切换配方失败：{0}"), target), ToastLevel.Warning, 3000);
            }
        }
        catch (System.Exception ex)
        {
            _logger?.Error($"[EquipmentCockpit] 切换配方失败：{ex.Message}", ex);
            _toastService?.Show(string.Format(Loc.T("Controls.EquipmentCockpit.RecipeSwitchFailedFormat", "切换配方失败：{0}"), target), ToastLevel.Error, 3000);
        }
    }

    // 已产生 / 清除 / 状态变更 / 周期轮询 → 统一刷新活跃告警摘要 + Top5 列表
    private void OnAlarmEvent(Alarm alarm) => OnAlarmRefreshRequested();
    /// <summary>
    /// The event arguments are ignored; every trigger results in a full re-read through
    /// RefreshAlarms.
    /// </summary>
    private void OnAlarmChangedEvent(AlarmChangedEventArgs args) => OnAlarmRefreshRequested();

    /// <summary>
    /// Used by all three alarm events. It marshals to the UI thread because ObservableCollection
    /// changes must happen on the thread that owns the bound view.
    /// </summary>
    private void OnAlarmRefreshRequested()
    {
        if (_disposed || !_isActive)
            return;

        if (_dispatcher != null && !_dispatcher.CheckAccess())
        {
            _dispatcher.BeginInvoke(new Action(RefreshAlarms));
            return;
        }

        RefreshAlarms();
    }

    /// <summary>
    /// Runs on the UI thread, either from a timer tick or after marshalling. It exits early while
    /// disposed or inactive.
    /// </summary>
    private void RefreshAlarms()
    {
        if (_disposed || !_isActive || _alarmService == null)
            return;
        try
        {
            // Materialized once so that the count and the ordering work from one snapshot.
            var active = _alarmService.GetActiveAlarms().ToList();
            // Success clears the failure flag so that the next failure is logged again.
            _alarmRefreshFailing = false;
            ActiveAlarmCount = active.Count;
            HasActiveAlarms = active.Count > 0;
            ActiveAlarmText = active.Count > 0
                ? string.Format(Loc.T("Controls.EquipmentCockpit.ActiveAlarmCountFormat", "{0} 条告警"), active.Count)
                : Loc.T("Controls.EquipmentCockpit.NoActiveAlarm", "无活动报警");

            // Top5：按级别降序、触发时间倒序
            var top = active
                .OrderByDescending(a => (int)a.Level)
                .ThenByDescending(a => a.OccurredTime)
                .Take(5)
                .ToList();

            // 报警 ID 序列不变时只原地更新字段，否则清空重建
            if (top.Count == TopAlarms.Count && top.Select((a, i) =>
                string.Equals(a.AlarmId, TopAlarms[i].AlarmId, StringComparison.Ordinal)).All(b => b))
            {
                // When the same alarm IDs appear in the same order, the existing items are updated
                // in place and the list does not flicker. A new higher-level alarm that shifts
                // positions makes the check fail and the list is rebuilt.
                for (var i = 0; i < top.Count; i++)
                {
                    TopAlarms[i].Update(top[i]);
                }
                return;
            }

            // Any change to the ID sequence, including a different count, clears the list and adds
            // fresh items.
            TopAlarms.Clear();
            foreach (var a in top)
            {
                TopAlarms.Add(new CockpitAlarmItemViewModel(a));
            }
        }
        catch (System.Exception ex)
        {
            // Later failures in the same run are swallowed silently until a refresh succeeds.
            if (!_alarmRefreshFailing)
            {
                _alarmRefreshFailing = true;
                _logger?.Debug($"[EquipmentCockpit] 刷新 Top 报警失败：{ex.Message}");
            }
        }
    }

    // 部件实时值周期轮询（500ms）
    private void RefreshComponentValues()
    {
        // Walks every component of every module of every card and lets each one pull its values
        // from the variable service.
        if (_disposed || !_isActive || _variableService == null)
            return;
        try
        {
            foreach (var station in Stations)
                foreach (var module in station.Modules)
                    foreach (var component in module.Components)
                        component.RefreshFromVariables(_variableService);
            // Reached only after a full pass. An exception stops the pass, so the remaining
            // components keep their old values until the next tick.
            _componentValueRefreshFailing = false;
        }
        catch (System.Exception ex)
        {
            if (!_componentValueRefreshFailing)
            {
                _componentValueRefreshFailing = true;
                // 部件值轮询属于展示辅助路径；只记录首次失败，避免后台计时器反复刷屏。
                _logger?.Debug($"[EquipmentCockpit] 刷新部件实时值失败：{ex.Message}");
            }
        }
    }

    /// <summary>
    /// 急停命令：先弹窗二次确认，再调用 <see cref="IEquipmentService.ReportEmergencyStop"/>。
    /// </summary>
    [RelayCommand]
    private void EmergencyStop()
    {
        // 二次确认——避免单点误触发急停
        if (_messageDialogService == null)
        {
            // Without a dialog service there is no confirmation step, and the stop is executed
            // immediately with a warning in the log.
            _logger?.Warn("[EquipmentCockpit] 急停二次确认对话框不可用，已直接执行");
            DispatchEmergencyStop();
            return;
        }

        // Cancelling the dialog returns before anything is dispatched.
        if (!_messageDialogService.ShowConfirm(
            Loc.T("Controls.EquipmentCockpit.EmergencyStopConfirmMessage", "确认执行急停？整机将立即进入 Aborted 状态。"),
            Loc.T("Controls.EquipmentCockpit.EmergencyStopConfirmTitle", "急停确认")))
        {
            return;
        }

        DispatchEmergencyStop();
    }

    /// <summary>
    /// The success log and toast run only when ReportEmergencyStop returns without throwing. A
    /// failure is logged and its message is shown in an error toast.
    /// </summary>
    private void DispatchEmergencyStop()
    {
        // 派发急停 + 写日志
        try
        {
            _equipmentService.ReportEmergencyStop(null);
            _logger?.Warn("[EquipmentCockpit] 用户触发整机急停");
            _toastService?.Show(
                Loc.T("Controls.EquipmentCockpit.EmergencyStopExecuted", "已执行急停"),
                ToastLevel.Warning,
                3000);
        }
        catch (System.Exception ex)
        {
            _logger?.Error($"[EquipmentCockpit] 急停执行失败：{ex.Message}", ex);
            _toastService?.Show(
                string.Format(Loc.T("Controls.EquipmentCockpit.EmergencyStopFailedFormat", "急停失败：{0}"), ex.Message),
                ToastLevel.Error,
                3000);
        }
    }

    /// <summary>
    /// Reset 命令：接入流程编排服务时走生产复位，否则调用 <see cref="IEquipmentService.ResetAsync"/>。
    /// </summary>
    [NoPermission("设备主页 Reset 复用当前设备服务的内部复位流程，权限收口后续由统一设备控制权限接管。")]
    [RelayCommand]
    private async Task ResetAsync()
    {
        // Uses the flow orchestration reset when that service is present and falls back to the
        // equipment service otherwise. Both paths share one success and failure handler.
        try
        {
            if (_flowOrchestration != null)
            {
                var result = await _flowOrchestration.ResetProductionAsync().ConfigureAwait(false);
                // A failed result is turned into an InvalidOperationException carrying Error, or
                // Message when Error is null, so it reaches the same catch as a thrown exception.
                if (!result.Success)
                    throw new InvalidOperationException(result.Error ?? result.Message);
            }
            else
            {
                await _equipmentService.ResetAsync().ConfigureAwait(false);
            }
            _logger?.Info("[EquipmentCockpit] 用户触发整机 Reset");
            _toastService?.Show(
                Loc.T("Controls.EquipmentCockpit.ResetTriggered", "已触发 Reset"),
                ToastLevel.Information,
                3000);
        }
        catch (System.Exception ex)
        {
            _logger?.Error($"[EquipmentCockpit] Reset 执行失败：{ex.Message}", ex);
            _toastService?.Show(
                string.Format(Loc.T("Controls.EquipmentCockpit.ResetFailedFormat", "Reset 失败：{0}"), ex.Message),
                ToastLevel.Error,
                3000);
        }
    }

    /// <summary>
    /// Ignored after Dispose, so it cannot restart stopped timers.
    /// </summary>
    public void SetActive(bool active)
    {
        if (_disposed)
            return;

        _isActive = active;
        if (active)
        {
            // Start on a timer that is already running has no effect, so calling SetActive(true)
            // twice is harmless.
            _alarmPollTimer?.Start();
            _valuePollTimer?.Start();
            RefreshAlarms();
            // Catches up on runtime events that were dropped while inactive. It may rebuild the
            // station cards if the equipment changed in the meantime.
            HandleRuntimeChanged();
            if (_oeeService != null)
                RefreshOeeKpis();
            // Runs only after HandleRuntimeChanged, so the values are pulled into the up-to-date
            // cards.
            RefreshComponentValues();
        }
        else
        {
            // 面板切出时暂停轮询计时器，减轻 UI 线程负担。
            _alarmPollTimer?.Stop();
            _valuePollTimer?.Stop();
        }
    }

    /// <summary>
    /// Only disposes the cards. Callers clear the collection themselves afterwards.
    /// </summary>
    private void DisposeStations()
    {
        foreach (var station in Stations)
            station.Dispose();
    }

    /// <summary>
    /// Repeated calls are no-ops. Setting _disposed first makes callbacks already queued for
    /// HandleRuntimeChanged and RefreshAlarms return without doing anything.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
            return;
        _disposed = true;
        _runtimeSubscription?.Dispose();
        _oeeSubscription?.Dispose();
        // These subscriptions can only exist when an alarm service was injected.
        if (_alarmService != null)
        {
            _alarmTriggeredSubscription?.Dispose();
            _alarmClearedSubscription?.Dispose();
            _alarmChangedSubscription?.Dispose();
        }
        _recipeSubscription?.Dispose();
        _alarmPollTimer?.Stop();
        _valuePollTimer?.Stop();
        // Cards are disposed before the collections are cleared so that the view releases items
        // that are already disposed.
        DisposeStations();
        Stations.Clear();
        TopAlarms.Clear();
    }
}
