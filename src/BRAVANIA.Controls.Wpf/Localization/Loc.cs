/*
 * Resolves display text by key for WPF. A registered lookup delegate is asked first. When it gives
 * nothing useful, the key is split at a dot into a resource-file name and an entry name and looked
 * up in embedded .resources of loaded assemblies whose names start with the listed prefixes, and
 * the key itself is the last resort. Proxy exposes the same lookup through a string indexer, and
 * NotifyLanguageChanged makes its bindings re-read every entry. The T markup extension returns
 * plain text before Initialize is called or for non-dependency properties, and otherwise returns a
 * one-way binding to the Proxy.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace BRAVANIA.Controls.Wpf.Localization;

/// <summary>
/// BRAVANIA.Controls.Wpf 本地化入口：提供静态文案读取与 XAML 绑定源。
/// </summary>
public static class Loc
{
    // 文案查询委托，由 Initialize 注册；未注册时回退到嵌入资源或 key 本身。
    private static Func<string, string, string>? _getText;
    /// <summary>
    /// Keyed by assembly full name plus "|" plus base name, so the same base name in two assemblies
    /// gets separate managers.
    /// </summary>
    private static readonly ConcurrentDictionary<string, ResourceManager> ResourceManagers = new(StringComparer.Ordinal);
    /// <summary>
    /// Manifest names compare case-insensitively; a name is removed when its manager throws
    /// MissingManifestResourceException, so later lookups skip it.
    /// </summary>
    private static readonly ConcurrentDictionary<Assembly, HashSet<string>> ManifestNameCache = new();
    private static readonly string ResourcePathPrefix = ".Resources.Localization.";
    private static readonly string[] AssemblyNamePrefixes = ["BRAVANIA.", "Plugin."];
    /// <summary>
    /// Rebuilt by GetCandidateAssemblies whenever the static constructor's AssemblyLoad handler has
    /// reset it to null.
    /// </summary>
    private static Assembly[]? _candidateAssembliesCache;
    private static readonly object CandidateAssembliesLock = new();

    static Loc()
    {
        // 应用域加载新程序集时失效候选程序集缓存
        AppDomain.CurrentDomain.AssemblyLoad += (_, _) => _candidateAssembliesCache = null;
    }

    /// <summary>
    /// 当前是否已完成文案源初始化。
    /// </summary>
    public static bool IsInitialized => _getText != null;

    /// <summary>
    /// 绑定文案查询入口；由上层注册语言服务。
    /// </summary>
    public static void Initialize(Func<string, string, string> getText)
    {
        _getText = getText;
    }

    /// <summary>
    /// 语言切换后刷新所有绑定了此类的视图
    /// </summary>
    public static void NotifyLanguageChanged()
    {
        Proxy.Instance.Refresh();
    }

    /// <summary>
    /// 按键读取文案；key 为空时返回 defaultValue 或空串。
    /// </summary>
    public static string T(string key, string? defaultValue = null)
    {
        if (string.IsNullOrWhiteSpace(key))
        {
            return defaultValue ?? string.Empty;
        }

        // A result equal to the key counts as a miss, just like an empty one, so a service that
        // echoes "Main.Title" back still falls through to the fallback chain.
        var value = _getText?.Invoke(key, defaultValue);
        if (!string.IsNullOrEmpty(value) && !string.Equals(value, key, StringComparison.Ordinal))
        {
            return value;
        }

        return ResolveFallbackText(key, defaultValue);
    }

    internal static string ResolveFallbackText(string key, string? defaultValue = null)
    {
        // A supplied default wins over embedded resources: T("A.B", "x") with a missing delegate
        // result returns "x" without searching any assembly.
        return defaultValue ?? TryGetEmbeddedResourceText(key) ?? key;
    }

    private static string? TryGetEmbeddedResourceText(string key)
    {
        // A key without a dot cannot name both a resource file and an entry.
        if (key.IndexOf('.') < 0)
        {
            return null;
        }

        var assemblies = GetCandidateAssemblies();
        for (var i = 0; i < assemblies.Length; i++)
        {
            var assembly = assemblies[i];
            var assemblyName = assembly.GetName().Name;
            if (string.IsNullOrWhiteSpace(assemblyName))
            {
                continue;
            }

            var manifestNames = ManifestNameCache.GetOrAdd(assembly,
                static a => new HashSet<string>(a.GetManifestResourceNames(), StringComparer.OrdinalIgnoreCase));
            if (manifestNames.Count == 0)
            {
                continue;
            }

            // Each pass splits at the next dot. For "Main.Window.Title", the first try is file
            // "Main" with entry "Window.Title", then file "Main.Window" with entry "Title".
            var searchStart = 0;
            while (true)
            {
                var separatorIndex = key.IndexOf('.', searchStart);
                // Stops when the dot is the first or last character, since the file or entry part
                // would be empty.
                if (separatorIndex <= 0 || separatorIndex >= key.Length - 1)
                {
                    break;
                }

                searchStart = separatorIndex + 1;

                var resourceKey = key[..separatorIndex];
                var resourceName = key[(separatorIndex + 1)..];
                // For assembly "BRAVANIA.App" and file "Main", this gives
                // "BRAVANIA.App.Resources.Localization.Main".
                var baseName = assemblyName + ResourcePathPrefix + resourceKey;
                var manifestName = $"{baseName}.resources";
                if (!manifestNames.Contains(manifestName))
                {
                    continue;
                }

                var cacheKey = assembly.FullName + "|" + baseName;
                var manager = ResourceManagers.GetOrAdd(cacheKey,
                    _ => new ResourceManager(baseName, assembly));

                try
                {
                    // The current UI culture is tried first, then the invariant culture; an empty
                    // string is treated as not found, and the search goes on with the next split.
                    var value = manager.GetString(resourceName, CultureInfo.CurrentUICulture)
                        ?? manager.GetString(resourceName, CultureInfo.InvariantCulture);
                    if (!string.IsNullOrEmpty(value))
                    {
                        return value;
                    }
                }
                catch (MissingManifestResourceException)
                {
                    manifestNames.Remove(manifestName);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// 过滤并缓存候选程序集列表；首次访问时构建，程序集加载时失效。
    /// </summary>
    private static Assembly[] GetCandidateAssemblies()
    {
        // 双重检查锁：避免首次构建后多线程重复过滤
        var cached = _candidateAssembliesCache;
        if (cached is not null) return cached;

        lock (CandidateAssembliesLock)
        {
            // 二次检查：获取锁前其他线程可能已完成构建
            if (_candidateAssembliesCache is not null) return _candidateAssembliesCache;

            // Dynamic assemblies are excluded because they carry no manifest resources to scan;
            // the prefix match is ordinal and case-sensitive.
            _candidateAssembliesCache = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a =>
                {
                    if (a.IsDynamic) return false;
                    var name = a.GetName().Name;
                    return name is not null && AssemblyNamePrefixes.Any(prefix =>
                        name.StartsWith(prefix, StringComparison.Ordinal));
                })
                .ToArray();
            return _candidateAssembliesCache;
        }
    }

}

/// <summary>
/// 文案 Proxy：触发文案变更通知的绑定源对象。
/// 提供 string 索引器，使 <c>[Key]</c> 这类属性路径绑定可解析 Proxy 的 Item[key]。
/// </summary>
public sealed class Proxy : INotifyPropertyChanged
{
    private Proxy()
    {
    }

    public static Proxy Instance { get; } = new();

    /// <summary>
    /// 按键读取当前文案（绑定源路径 <c>[Key]</c> / <c>Item[key]</c> 的访问入口）。
    /// </summary>
    public string this[string key] => Loc.T(key);

    public event PropertyChangedEventHandler? PropertyChanged;

    internal void Refresh()
    {
        // "Item[]" tells WPF that every indexer value changed, so each [Key] binding on the Proxy
        // re-reads its text.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
    }
}

/// <summary>
/// XAML 标记扩展：在加载阶段解析文案；
/// 对依赖属性建立到 <see cref="Proxy"/> 的单向绑定，对普通属性回退到静态解析。
/// </summary>
[MarkupExtensionReturnType(typeof(string))]
public class T : MarkupExtension
{
    [ConstructorArgument("key")]
    public string Key { get; set; } = string.Empty;

    public string? Default { get; set; }

    public T() { }

    public T(string key) => Key = key;

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        if (string.IsNullOrEmpty(Key))
        {
            return Default ?? string.Empty;
        }

        var target = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
        // Computed before the initialization check because it serves both as the return value
        // before Initialize and as the binding's FallbackValue.
        var fallback = Loc.ResolveFallbackText(Key, Default);

        if (!Loc.IsInitialized)
        {
            return fallback;
        }

        if (target?.TargetProperty is DependencyProperty)
        {
            var binding = new Binding
            {
                Source = Proxy.Instance,
                Path = new PropertyPath("[(0)]", Key),
                Mode = BindingMode.OneWay,
                FallbackValue = fallback,
            };
            // Returns the binding expression for the dependency property, so the target updates
            // whenever Proxy raises its change notification.
            return binding.ProvideValue(serviceProvider);
        }

        // Non-dependency targets get a one-time string that does not follow later language
        // changes.
        return Loc.T(Key, fallback);
    }
}
