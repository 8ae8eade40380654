using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using BRAVANIA.Controls.Wpf.Mvvm;

namespace BRAVANIA.Controls.Wpf.Logging;

/// <summary>
/// 主题化日志面板的视图模型：
/// <list type="bullet">
/// <item><description>维护 <see cref="Entries"/> 原始条目，并按 <c>ShowTrace/Debug/Info/Warning/Error/Fatal</c>
/// 六组级别可见性过滤投影到 <see cref="FilteredEntries"/> 视图。</description></item>
/// <item><description>暴露 <see cref="AddLog"/>/<see cref="Clear"/> 方法与 <see cref="ClearCommand"/> 绑定命令。</description></item>
/// </list>
/// <see cref="AddLog"/>/<see cref="Clear"/> 必须在 UI 线程调用，本类不内嵌 <c>Dispatcher</c> 调度。
/// </summary>
public class BRAVANIALogViewModel : ObservableObject
{
    private readonly ICollectionView _filteredView;

    // 六组级别可见性：Trace 默认不可见、其余五组默认可见
    private bool _showTrace;
    private bool _showDebug = true;
    private bool _showInfo = true;
    private bool _showWarning = true;
    private bool _showError = true;
    private bool _showFatal = true;

    /// <summary>
    /// 创建日志视图模型。
    /// </summary>
    /// <param name="maxEntries">条目硬上限。</param>
    public BRAVANIALogViewModel(int maxEntries = 1000)
    {
        // Not range-checked. AddLog trims down to this value, so with 0 every new entry is removed
        // as soon as it is added.
        MaxEntries = maxEntries;
        Entries = new ObservableCollection<BRAVANIALogEntry>();

        // GetDefaultView returns the same shared view for this collection, so this filter also
        // applies to any other binding that uses Entries' default view.
        _filteredView = CollectionViewSource.GetDefaultView(Entries);
        // The view does not observe the Show* flags, so each setter calls RefreshFilter to re-run
        // this predicate.
        _filteredView.Filter = FilterEntry;

        ClearCommand = new RelayCommand(Clear);
    }

    /// <summary>条目硬上限；每次 <see cref="AddLog"/> 后若超出则自 0 下标循环删至不超过该值。</summary>
    public int MaxEntries { get; }

    /// <summary>原始条目集合（全量）；按级别可见性的投影见 <see cref="FilteredEntries"/>。</summary>
    public ObservableCollection<BRAVANIALogEntry> Entries { get; }

    /// <summary>过滤后的 <see cref="ICollectionView"/>；数据源为 <see cref="Entries"/>。</summary>
    public ICollectionView FilteredEntries => _filteredView;

    /// <summary>Trace 级是否呈现；变更时即刻刷新 <see cref="FilteredEntries"/>。</summary>
    public bool ShowTrace
    {
        get => _showTrace;
        // SetProperty returns false when the value is unchanged, so the view is refreshed only on
        // a real change.
        set { if (SetProperty(ref _showTrace, value)) RefreshFilter(); }
    }

    /// <summary>Debug 级是否呈现；变更时即刻刷新 <see cref="FilteredEntries"/>。</summary>
    public bool ShowDebug
    {
        get => _showDebug;
        set { if (SetProperty(ref _showDebug, value)) RefreshFilter(); }
    }

    /// <summary>Info 级是否呈现；变更时即刻刷新 <see cref="FilteredEntries"/>。</summary>
    public bool ShowInfo
    {
        get => _showInfo;
        set { if (SetProperty(ref _showInfo, value)) RefreshFilter(); }
    }

    /// <summary>Warning 级是否呈现；变更时即刻刷新 <see cref="FilteredEntries"/>。</summary>
    public bool ShowWarning
    {
        get => _showWarning;
        set { if (SetProperty(ref _showWarning, value)) RefreshFilter(); }
    }

    /// <summary>Error 级是否呈现；变更时即刻刷新 <see cref="FilteredEntries"/>。</summary>
    public bool ShowError
    {
        get => _showError;
        set { if (SetProperty(ref _showError, value)) RefreshFilter(); }
    }

    /// <summary>Fatal 级是否呈现；变更时即刻刷新 <see cref="FilteredEntries"/>。</summary>
    public bool ShowFatal
    {
        get => _showFatal;
        set { if (SetProperty(ref _showFatal, value)) RefreshFilter(); }
    }

    /// <summary>清空命令（绑定到视图层按钮/菜单）。</summary>
    public ICommand ClearCommand { get; }

    /// <summary>
    /// 追加一条日志：时间戳取调用时刻本地时间 <see cref="DateTime.Now"/>，随后
    /// 自 0 下标循环删除直至数量不超过 <see cref="MaxEntries"/>。
    /// 必须在 UI 线程调用。
    /// </summary>
    public void AddLog(BRAVANIALogLevel level, string message)
    {
        // The view filters added items itself, so no Refresh is needed after adding.
        Entries.Add(new BRAVANIALogEntry
        {
            Timestamp = DateTime.Now,
            Level = level,
            Message = message,
        });

        // 自 0 下标循环删除最旧条目
        while (Entries.Count > MaxEntries)
        {
            // With MaxEntries = 1000, the 1001st add removes exactly one entry here. The loop only
            // runs more than once if items were added to the public Entries directly.
            Entries.RemoveAt(0);
        }
    }

    /// <summary>清空所有日志。</summary>
    public void Clear()
    {
        // The Show* flags are kept; only the entries are dropped.
        Entries.Clear();
    }

    /// <summary>
    /// <see cref="ICollectionView.Filter"/> 谓词：依当前 <see cref="ShowTrace"/>/<see cref="ShowDebug"/>/<see cref="ShowInfo"/>/
    /// <see cref="ShowWarning"/>/<see cref="ShowError"/>/<see cref="ShowFatal"/> 判定条目级别是否可见。
    /// </summary>
    private bool FilterEntry(object item)
    {
        if (item is not BRAVANIALogEntry entry)
        {
            // Items that are not log entries are always hidden.
            return false;
        }

        // Level values outside the six named ones stay visible whatever the flags say.
        return entry.Level switch
        {
            BRAVANIALogLevel.Trace   => ShowTrace,
            BRAVANIALogLevel.Debug   => ShowDebug,
            BRAVANIALogLevel.Info    => ShowInfo,
            BRAVANIALogLevel.Warning => ShowWarning,
            BRAVANIALogLevel.Error   => ShowError,
            BRAVANIALogLevel.Fatal   => ShowFatal,
            _                   => true,  // 未知等级默认可见
        };
    }

    private void RefreshFilter()
    {
        _filteredView.Refresh();
    }
}
