/*
 * Turns icon names into cached, frozen Geometry resources. ResolveKey normalises the input by
 * trimming it, dropping an "Icon." prefix and mapping old emoji or short labels to canonical keys.
 * GetGeometry then checks the cache and falls back to the application resources. The converter
 * lets bindings use the same lookup path.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace BRAVANIA.Controls.Wpf
{
    /// <summary>
    /// BRAVANIA 向量 icon 目錄：key → Geometry 的快取查找器。
    /// </summary>
    public static class IconCatalog
    {
        /// <summary>
        /// The cache is case-insensitive and thread-safe. Only geometries that were found are
        /// stored, so a missing key is looked up again on every call.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Geometry?> Cache = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>舊 emoji / 字串 icon → canonical icon key 的相容映射。</summary>
        private static readonly IReadOnlyDictionary<string, string> AliasMap =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["⬆"] = "ArrowUp",
                ["⬇"] = "ArrowDown",
                ["📦"] = "Package",
                ["🧩"] = "Package",
                ["🏭"] = "Factory",
                ["🚦"] = "SignalTower",
                ["⚙"] = "Settings",
                ["⚙\uFE0F"] = "Settings",
                ["🔧"] = "Control",
                ["💡"] = "Light",
                ["📡"] = "Comm",
                ["📋"] = "Recipe",
                ["📊"] = "Data",
                ["📐"] = "Point",
                ["🎯"] = "Target",
                ["📍"] = "Location",
                ["🔬"] = "Process",
                ["👤"] = "User",
                ["📷"] = "Camera",
                ["⚠"] = "Alarm",
                ["⚠\uFE0F"] = "Alarm",
                ["❓"] = "Help",
                ["🚀"] = "Rocket",
                ["🔄"] = "Loop",
                ["↩\uFE0F"] = "Reset",
                ["▶"] = "Play",
                ["▶\uFE0F"] = "Play",
                ["■"] = "Stop",
                ["⏱"] = "Timer",
                ["⏲"] = "Timer",
                ["◆"] = "Branch",
                ["💬"] = "Message",
                ["⌨"] = "Edit",
                ["☑"] = "Check",
                ["V"] = "Variable",
                ["fx"] = "Function",
                ["≶"] = "Compare",
                ["±"] = "Math",
                ["📣"] = "Bell",
                ["⏳"] = "Wait",
                ["↺"] = "Reset",
                ["⇄"] = "Comm",
                ["⇢"] = "Send",
                ["⇠"] = "Receive",
                ["M"] = "Comm",
                ["PLC"] = "Comm",
                ["DO"] = "Plug",
                ["DI"] = "Plug",
                ["CY"] = "Plug",
                ["A"] = "Motion",
                ["R"] = "Motion",
                ["⌂"] = "Home",
                ["XY"] = "Point",
                ["／"] = "Trajectory",
                ["◜"] = "Trajectory",
                ["•"] = "Point",
                ["✓"] = "Check",
                ["◎"] = "Target",
                ["⇑"] = "Motion",
                ["🤖"] = "Robot",
                ["✋"] = "Robot",
                ["✦"] = "Target",
                ["⌖"] = "Location",
                ["🖼"] = "Image",
                ["💾"] = "Save",
                ["◫"] = "Search",
                ["⬒"] = "Search",
                ["▦"] = "Data",
                ["OCR"] = "Document",
                ["▣"] = "Image",
                ["✎"] = "Edit",
                ["◌"] = "Filter",
                ["◐"] = "Threshold",
                ["▭"] = "Frame",
                ["📏"] = "Measure",
                ["↔"] = "Measure",
                ["∠"] = "Measure",
                ["⊣"] = "Filter",
                ["○"] = "Target",
                ["C#"] = "Script",
                ["ST"] = "Script",
                ["🗒"] = "Document",
                ["{}"] = "Script",
                ["CG"] = "Control",
                ["L"] = "Language",
                ["S"] = "Factory",
                ["Info"] = "Info",
                ["Vacuum"] = "Vacuum",
                ["Gas"] = "Gas",
                ["Power"] = "Power",
                ["Clock"] = "Timer",
                ["Shield"] = "Shield",
                ["recipe"] = "Recipe",
                ["list"] = "Data",
                ["edit"] = "Edit",
                ["process"] = "Process",
                ["version"] = "Document",
                ["compare"] = "Compare",
                ["recycle"] = "Reset",
                ["settings"] = "Settings",
                ["vacuum"] = "Vacuum",
                ["gas"] = "Gas",
                ["power"] = "Power",
                ["time"] = "Timer",
                ["motion"] = "Motion",
                ["safety"] = "Shield",
                ["info"] = "Info",
                ["Success"] = "Check",
                ["Warning"] = "Alarm",
                ["Error"] = "Stop",
            };

        // ──────────────────────────────────────────────
        // 查詢
        // ──────────────────────────────────────────────
        public static Geometry? GetGeometry(string? iconKey)
        {
            // Example: " Icon.Clock" resolves to "Timer", which is then looked up as the resource
            // "Icon.Timer". Null, blank and whitespace input all resolve to empty and return null.
            string canonicalKey = ResolveKey(iconKey);
            if (string.IsNullOrEmpty(canonicalKey))
                return null;

            if (Cache.TryGetValue(canonicalKey, out var cached))
                return cached;

            // The cache is filled only after a successful lookup. Keys that are not found stay
            // uncached, so a resource added later can still be found.
            if (TryFindResourceGeometry(canonicalKey, out var geometry))
            {
                Cache[canonicalKey] = geometry;
                return geometry;
            }

            return null;
        }

        public static string ResolveKey(string? iconKey)
        {
            if (string.IsNullOrWhiteSpace(iconKey))
                return string.Empty;

            // The "Icon." prefix is stripped without regard to case, and only after trimming. The
            // alias lookup runs on the stripped key. Keys with no alias are returned as they are.
            string key = iconKey.Trim();
            if (key.StartsWith("Icon.", StringComparison.OrdinalIgnoreCase))
                key = key["Icon.".Length..];

            return AliasMap.TryGetValue(key, out string? mapped) ? mapped : key;
        }

        /// <summary>
        /// The prefixed resource name "Icon.{key}" is tried before the bare key. If
        /// Application.Current is null, no resource is found and the method returns false.
        /// </summary>
        private static bool TryFindResourceGeometry(string canonicalKey, out Geometry geometry)
        {
            geometry = (Application.Current?.TryFindResource($"Icon.{canonicalKey}") as Geometry)!;
            geometry ??= (Application.Current?.TryFindResource(canonicalKey) as Geometry)!;
            if (geometry is null)
                return false;

            // Freezing lets one geometry instance be shared by every icon and read from other
            // threads. A geometry that cannot be frozen is returned as it is.
            if (!geometry.IsFrozen && geometry.CanFreeze)
                geometry.Freeze();
            return true;
        }
    }

    /// <summary>
    /// 將 "Play" / "Settings" 等 icon key 轉成 IconCatalog 的 Geometry。
    /// </summary>
    [ValueConversion(typeof(string), typeof(Geometry))]
    public sealed class IconKeyToGeometryConverter : IValueConverter
    {
        /// <summary>
        /// Shared instance for use through x:Static. The converter holds no state.
        /// </summary>
        public static readonly IconKeyToGeometryConverter Instance = new();

        /// <summary>
        /// A non-string value falls back to the converter parameter, so a fixed key can be passed
        /// as ConverterParameter.
        /// </summary>
        public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
            => IconCatalog.GetGeometry(value as string ?? parameter as string);

        /// <summary>
        /// The conversion is one-way, because a geometry cannot be mapped back to a key.
        /// </summary>
        public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
            => throw new NotSupportedException();
    }
}
