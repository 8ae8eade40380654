/*
 * Loads guide scripts from the JSON files next to the plugin assembly once and caches the list for
 * later calls. GetGuides guards the first call with a double-checked lock around LoadGuides.
 * LoadGuides finds the assembly's folder, lists the top-level files and passes each one to
 * TryLoadScript. A failed listing, read or parse is logged as a warning and gives an empty list or
 * a skipped file, not an exception.
 */
using System.Reflection;
using BRAVANIA.Core.Abstractions;

namespace BRAVANIA.Controls.Wpf.Guides;

/// <summary>
/// 文件系统引导脚本源。<br/>
/// 扫描当前插件程序集所在目录下的 <c>Resources/Guides</c> 子目录，收集所有 JSON 引导脚本文件并反序列化。<br/>
/// 依赖磁盘布局约定（<c>Resources/Guides</c> + <c>.json</c>）。
/// </summary>
public sealed class FileSystemGuideSource : IGuideSource
{
    /// <summary>引导脚本物理存放目录（相对插件程序集输出目录）。</summary>
    private const string GuidesRelativeDirectory = @"Resources\Guides";

    /// <summary>文件匹配模式。</summary>
    private const string GuideSearchPattern = "*.json";

    private readonly Assembly _pluginAssembly;
    private readonly ILogService? _logger;
    /// <summary>
    /// Null until the first load; once set it is never cleared, so files added later are not seen
    /// by this instance.
    /// </summary>
    private IReadOnlyList<GuideScript>? _cache;
    private readonly object _gate = new();

    /// <summary>
    /// 初始化引导源。
    /// </summary>
    /// <param name="pluginAssembly">插件程序集，用于解析输出目录。</param>
    /// <param name="logger">日志服务（可选），用于诊断加载失败。</param>
    public FileSystemGuideSource(Assembly pluginAssembly, ILogService? logger = null)
    {
        _pluginAssembly = pluginAssembly ?? throw new ArgumentNullException(nameof(pluginAssembly));
        _logger = logger;
    }

    /// <inheritdoc/>
    public IReadOnlyList<GuideScript> GetGuides()
    {
        // Fast path without the lock once the cache is filled.
        if (_cache is not null) return _cache;

        lock (_gate)
        {
            // Checked again inside the lock so that callers racing on the first use load the
            // folder only once.
            if (_cache is null)
            {
                // The result is cached even when it is an empty array, so a missing folder or a
                // failed listing is not retried.
                _cache = LoadGuides();
            }
        }

        return _cache;
    }

    private IReadOnlyList<GuideScript> LoadGuides()
    {
        var assemblyDir = GetAssemblyDirectory();
        if (assemblyDir is null) return Array.Empty<GuideScript>();

        var guidesDir = Path.Combine(assemblyDir, GuidesRelativeDirectory);
        if (!Directory.Exists(guidesDir)) return Array.Empty<GuideScript>();

        var list = new List<GuideScript>();
        string[] files;
        try
        {
            // Only files directly in the folder are read and subfolders are ignored; the order is
            // whatever the file system returns.
            files = Directory.GetFiles(guidesDir, GuideSearchPattern, SearchOption.TopDirectoryOnly);
        }
        catch (Exception ex)
        {
            _logger?.Warn($"[Guide] 枚举引导目录失败，已跳过：{guidesDir}，{ex.Message}");
            return Array.Empty<GuideScript>();
        }

        foreach (var file in files)
        {
            // A null result means the file was skipped, so one bad file does not stop the others.
            var script = TryLoadScript(file);
            if (script is not null)
                list.Add(script);
        }

        return list;
    }

    private GuideScript? TryLoadScript(string filePath)
    {
        try
        {
            var json = File.ReadAllText(filePath);
            var script = GuideScriptSerializer.FromJson(json);
            // A null result from the serializer is logged, then returned, and LoadGuides drops it.
            if (script is null)
            {
                _logger?.Warn($"[Guide] 引导脚本内容为空，已跳过：{filePath}");
            }
            return script;
        }
        catch (Exception ex)
        {
            // Read errors and parse errors both end here and turn into a skipped file.
            _logger?.Warn($"[Guide] 引导脚本加载失败，已跳过：{filePath}，{ex.Message}");
            return null;
        }
    }

    private string? GetAssemblyDirectory()
    {
        var location = _pluginAssembly.Location;
        if (string.IsNullOrEmpty(location)) return null;
        // Can give null for a root path, which LoadGuides turns into an empty result.
        return Path.GetDirectoryName(location);
    }
}
