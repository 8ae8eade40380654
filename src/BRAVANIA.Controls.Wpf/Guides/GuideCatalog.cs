/*
 * Merges the scripts of every injected guide source into one list and a per-view index, both built
 * on first access. All and GetForView both call EnsureLoaded, which uses a double-checked lock.
 * EnsureLoaded skips any source that throws, with a warning, and also skips null lists and null
 * scripts. Scripts keep their source order and then their order within the source, and duplicates
 * are kept.
 */
using BRAVANIA.Core.Abstractions;

namespace BRAVANIA.Controls.Wpf.Guides;

/// <summary>
/// 基于多个 <see cref="IGuideSource"/> 的聚合引导目录。<br/>
/// 各插件提供自己的 <see cref="IGuideSource"/> 实现。
/// </summary>
public sealed class GuideCatalog : IGuideCatalog
{
    /// <summary>
    /// Enumerated only once, inside EnsureLoaded, so later changes to the sequence are not picked
    /// up.
    /// </summary>
    private readonly IEnumerable<IGuideSource> _sources;
    private readonly ILogService? _logger;
    private IReadOnlyList<GuideScript>? _all;
    /// <summary>
    /// Keys compare case-insensitively, so "Main" and "main" share one list.
    /// </summary>
    private Dictionary<string, List<GuideScript>>? _byView;
    private readonly object _gate = new();

    /// <summary>
    /// 初始化聚合引导目录。
    /// </summary>
    /// <param name="sources">各引导来源（如各插件的 <see cref="FileSystemGuideSource"/>）。</param>
    /// <param name="logger">日志服务（可选），用于诊断来源加载失败。</param>
    public GuideCatalog(IEnumerable<IGuideSource> sources, ILogService? logger = null)
    {
        _sources = sources ?? throw new ArgumentNullException(nameof(sources));
        _logger = logger;
    }

    /// <inheritdoc/>
    public IReadOnlyList<GuideScript> All
    {
        get
        {
            EnsureLoaded();
            // EnsureLoaded always leaves _all set when it returns.
            return _all!;
        }
    }

    /// <inheritdoc/>
    public IReadOnlyList<GuideScript> GetForView(string viewId)
    {
        // A blank id returns an empty result without triggering a load.
        if (string.IsNullOrWhiteSpace(viewId)) return Array.Empty<GuideScript>();
        EnsureLoaded();
        // The stored list itself is handed out as read-only; an unknown view gives an empty array.
        return _byView!.TryGetValue(viewId, out var list) ? list : Array.Empty<GuideScript>();
    }

    private void EnsureLoaded()
    {
        if (_all is not null) return;

        lock (_gate)
        {
            if (_all is not null) return;

            var all = new List<GuideScript>();
            var byView = new Dictionary<string, List<GuideScript>>(StringComparer.OrdinalIgnoreCase);
            foreach (var source in _sources)
            {
                IReadOnlyList<GuideScript> scripts;
                try
                {
                    scripts = source.GetGuides();
                }
                catch (Exception ex)
                {
                    // 单个来源异常不应阻塞聚合目录；跳过异常来源，其余脚本继续可用。
                    _logger?.Warn($"[Guide] 引导来源加载失败，已跳过：{source.GetType().FullName}，{ex.Message}");
                    continue;
                }
                if (scripts is null) continue;
                foreach (var script in scripts)
                {
                    if (script is null) continue;
                    all.Add(script);
                    // A script with a blank ViewId appears in All but in no view list.
                    if (!string.IsNullOrWhiteSpace(script.ViewId))
                    {
                        if (!byView.TryGetValue(script.ViewId, out var list))
                        {
                            list = new List<GuideScript>();
                            byView[script.ViewId] = list;
                        }
                        list.Add(script);
                    }
                }
            }

            // Assigned before _all, the only field the unlocked check reads, so GetForView should
            // not find _all set while _byView is still null.
            _byView = byView;
            _all = all;
        }
    }
}
