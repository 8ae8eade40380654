/*
 * Keeps one static style pack and color mode for the whole application and applies them by adding
 * or swapping WPF merged resource dictionaries, identified by the case-insensitive OriginalString
 * of their Source. Initialize and SetStylePack make sure the theme, style-pack and filter
 * dictionaries are present, then hand off to ApplyColorMode. ApplyColorMode swaps the color
 * dictionary at application level, in every open window and in each window's visual tree, then
 * raises ColorModeChanged. EnsureDesignTimeTheme works apart from the static state: it injects
 * dictionaries into an element, and into the application when one exists or can be created, so
 * that a designer or an app without a color dictionary can still render.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace BRAVANIA.Controls.Wpf;

public static class ThemeManager
{
    /// <summary>
    /// These fragments are substring tests in ReplaceColorDict and EnsureStylePack, so they also
    /// match the Industrial color files (for example "IndustrialDark.xaml" contains "Dark.xaml")
    /// and any StylePack.xaml path.
    /// </summary>
    private const string DarkFileName = "Dark.xaml";
    private const string LightFileName = "Light.xaml";
    private const string StylePackFileName = "StylePack.xaml";
    private const string ColorFileNameSegment = "/Themes/Colors/";

    /// <summary>
    /// Both fields are written before the Application.Current check in each setter, so the chosen
    /// mode survives even when no application exists yet.
    /// </summary>
    private static ThemeStylePack _stylePack = ThemeStylePack.Industrial;
    private static ThemeColorMode _colorMode = ThemeColorMode.Light;

    private static readonly Uri ThemeUri =
        new("pack://application:,,,/BRAVANIA.Controls.Wpf;component/Themes/BRAVANIATheme.xaml");
    private static readonly Uri ControlsUri =
        new("pack://application:,,,/BRAVANIA.Controls.Wpf;component/Themes/BRAVANIAControls.xaml");
    private static readonly Uri FiltersUri =
        new("pack://application:,,,/BRAVANIA.Controls.Wpf;component/Themes/Filters.xaml");

    private static readonly Uri ClassicStylePackUri =
        new("pack://application:,,,/BRAVANIA.Controls.Wpf;component/Themes/Styles/Classic/StylePack.xaml");
    private static readonly Uri IndustrialStylePackUri =
        new("pack://application:,,,/BRAVANIA.Controls.Wpf;component/Themes/Styles/Industrial/StylePack.xaml");

    private static readonly Uri DarkColorUri =
        new("pack://application:,,,/BRAVANIA.Controls.Wpf;component/Themes/Colors/Dark.xaml");
    private static readonly Uri LightColorUri =
        new("pack://application:,,,/BRAVANIA.Controls.Wpf;component/Themes/Colors/Light.xaml");
    private static readonly Uri IndustrialLightColorUri =
        new("pack://application:,,,/BRAVANIA.Controls.Wpf;component/Themes/Colors/IndustrialLight.xaml");
    private static readonly Uri IndustrialDarkColorUri =
        new("pack://application:,,,/BRAVANIA.Controls.Wpf;component/Themes/Colors/IndustrialDark.xaml");

    public static bool IsDark => _colorMode == ThemeColorMode.Dark;
    public static ThemeColorMode ColorMode => _colorMode;
    public static ThemeStylePack StylePack => _stylePack;

    /// <summary>
    /// Raised only at the end of ApplyColorMode, with a null sender and the new mode as its
    /// argument, and only when an application exists.
    /// </summary>
    public static event EventHandler<ThemeColorMode>? ColorModeChanged;

    /// <summary>
    /// The order matters: theme, style pack and filters are appended in that order when missing,
    /// and the color dictionary is added last. In WPF, a later merged dictionary wins on key
    /// lookup.
    /// </summary>
    public static void Initialize(ThemeStylePack stylePack, ThemeColorMode colorMode)
    {
        _stylePack = stylePack;
        _colorMode = colorMode;
        var app = System.Windows.Application.Current;
        if (app is null)
        {
            return;
        }

        EnsureDictionary(app.Resources.MergedDictionaries, ThemeUri);
        EnsureStylePack(app.Resources.MergedDictionaries, GetStylePackUri(_stylePack));
        EnsureDictionary(app.Resources.MergedDictionaries, FiltersUri);
        // ApplyColorMode reads _stylePack, which was set above, to choose between the Industrial
        // and Classic color files.
        ApplyColorMode(colorMode);
    }

    public static void ApplyColorMode(ThemeColorMode colorMode)
    {
        _colorMode = colorMode;
        var app = System.Windows.Application.Current;
        if (app is null)
        {
            return;
        }

        var colorUri = GetColorUri(_stylePack, colorMode);
        // Replaces every matching color dictionary in place. The target is appended only when the
        // application has none.
        if (!ReplaceColorDict(app.Resources.MergedDictionaries, colorUri))
        {
            app.Resources.MergedDictionaries.Add(new System.Windows.ResourceDictionary { Source = colorUri });
        }

        // Only existing color dictionaries are swapped in windows and their descendants. None are
        // added there, so an element without one keeps resolving through the application level.
        foreach (System.Windows.Window window in app.Windows)
        {
            ReplaceColorDict(window.Resources.MergedDictionaries, colorUri);
            ReplaceInVisualTree(window, colorUri);
        }

        ColorModeChanged?.Invoke(null, colorMode);
    }

    /// <summary>
    /// Does the same as Initialize but keeps the current color mode, so the color file is re-chosen
    /// for the new pack. For example, Classic+Dark becomes IndustrialDark.xaml.
    /// </summary>
    internal static void SetStylePack(ThemeStylePack stylePack)
    {
        _stylePack = stylePack;
        var app = System.Windows.Application.Current;
        if (app is null)
        {
            return;
        }

        EnsureDictionary(app.Resources.MergedDictionaries, ThemeUri);
        EnsureStylePack(app.Resources.MergedDictionaries, GetStylePackUri(_stylePack));
        EnsureDictionary(app.Resources.MergedDictionaries, FiltersUri);
        ApplyColorMode(_colorMode);
    }

    /// <summary>
    /// Any mode other than Dark switches to Dark.
    /// </summary>
    public static void Toggle()
    {
        ApplyColorMode(IsDark ? ThemeColorMode.Light : ThemeColorMode.Dark);
    }

    /// <summary>
    /// Uses the stylePack and colorMode parameters only and never changes the static state or
    /// raises ColorModeChanged.
    /// </summary>
    public static void EnsureDesignTimeTheme(
        System.Windows.FrameworkElement element,
        ThemeColorMode colorMode = ThemeColorMode.Dark,
        ThemeStylePack stylePack = ThemeStylePack.Industrial)
    {
        if (element is null || !ShouldInjectDesignTheme(element))
        {
            return;
        }

        // Creating an application here gives element lookups an application-level fallback. If
        // creation fails, appDicts is null and only the element is populated.
        var appDicts = EnsureApplication()?.Resources.MergedDictionaries;
        var elementDicts = element.Resources.MergedDictionaries;

        if (appDicts is not null)
        {
            EnsureDictionary(appDicts, ThemeUri);
            EnsureStylePack(appDicts, GetStylePackUri(stylePack));
            EnsureDictionary(appDicts, FiltersUri);
        }

        EnsureDictionary(elementDicts, ThemeUri);
        EnsureStylePack(elementDicts, GetStylePackUri(stylePack));
        EnsureDictionary(elementDicts, FiltersUri);

        var colorUri = GetColorUri(stylePack, colorMode);
        // The ReferenceEquals check skips the application list when it is the same list as the
        // element's, so it is not processed twice.
        if (appDicts is not null && !ReferenceEquals(appDicts, elementDicts) && !ReplaceColorDict(appDicts, colorUri))
        {
            // The color dictionary is inserted at index 0 rather than appended, so the theme,
            // style pack and filters merged after it take precedence on shared keys.
            appDicts.Insert(0, new System.Windows.ResourceDictionary { Source = colorUri });
        }

        if (!ReplaceColorDict(elementDicts, colorUri))
        {
            elementDicts.Insert(0, new System.Windows.ResourceDictionary { Source = colorUri });
        }
    }

    public static void EnsureDesignTimeTheme(System.Windows.FrameworkElement element, bool isDark, ThemeStylePack stylePack)
    {
        EnsureDesignTimeTheme(element, isDark ? ThemeColorMode.Dark : ThemeColorMode.Light, stylePack);
    }

    /// <summary>
    /// Uses the static style pack and color mode. It replaces only color dictionaries that the
    /// element or its visual descendants already have and adds none.
    /// </summary>
    public static void ApplyToElement(System.Windows.FrameworkElement element)
    {
        var colorUri = GetColorUri(_stylePack, _colorMode);
        if (element.Resources.MergedDictionaries.Count > 0)
        {
            ReplaceColorDict(element.Resources.MergedDictionaries, colorUri);
        }

        ReplaceInVisualTree(element, colorUri);
    }

    /// <summary>
    /// Any value other than Industrial falls back to the Classic pack.
    /// </summary>
    private static Uri GetStylePackUri(ThemeStylePack stylePack)
    {
        return stylePack == ThemeStylePack.Industrial ? IndustrialStylePackUri : ClassicStylePackUri;
    }

    /// <summary>
    /// Industrial maps Light and Dark to its own files, and any other mode value to the shared
    /// Light file. Every other pack gets Dark.xaml for Dark and Light.xaml otherwise.
    /// </summary>
    private static Uri GetColorUri(ThemeStylePack stylePack, ThemeColorMode colorMode)
    {
        if (stylePack == ThemeStylePack.Industrial)
        {
            return colorMode switch
            {
                ThemeColorMode.Light => IndustrialLightColorUri,
                ThemeColorMode.Dark => IndustrialDarkColorUri,
                _ => LightColorUri
            };
        }

        return colorMode == ThemeColorMode.Dark ? DarkColorUri : LightColorUri;
    }

    /// <summary>
    /// Treats every dictionary whose Source matches a color fragment as a color slot and replaces
    /// each one, not just the first. It returns whether any slot was seen, even when none needed
    /// replacing.
    /// </summary>
    private static bool ReplaceColorDict(System.Collections.Generic.IList<System.Windows.ResourceDictionary> dicts, Uri targetUri)
    {
        var found = false;
        for (var i = 0; i < dicts.Count; i++)
        {
            var d = dicts[i];
            var src = d.Source;
            if (src is null)
            {
                continue;
            }

            var raw = src.OriginalString;
            if (raw.IndexOf(DarkFileName, StringComparison.OrdinalIgnoreCase) < 0 &&
                raw.IndexOf(LightFileName, StringComparison.OrdinalIgnoreCase) < 0 &&
                raw.IndexOf(ColorFileNameSegment, StringComparison.OrdinalIgnoreCase) < 0)
            {
                continue;
            }

            found = true;
            // A new dictionary is created only when the source differs, so a dictionary that
            // already points at the target is not reloaded.
            if (!string.Equals(src.OriginalString, targetUri.OriginalString, StringComparison.OrdinalIgnoreCase))
            {
                dicts[i] = new System.Windows.ResourceDictionary { Source = targetUri };
            }
        }

        return found;
    }

    /// <summary>
    /// A StylePack.xaml entry or the plain controls dictionary counts as the style-pack slot and is
    /// replaced in place, keeping its position. The target is appended only when no slot exists.
    /// </summary>
    private static void EnsureStylePack(System.Collections.Generic.IList<System.Windows.ResourceDictionary> dicts, Uri targetUri)
    {
        var found = false;
        for (var i = 0; i < dicts.Count; i++)
        {
            var src = dicts[i].Source;
            if (src is null)
            {
                continue;
            }

            var raw = src.OriginalString;
            if (raw.IndexOf(StylePackFileName, StringComparison.OrdinalIgnoreCase) < 0 &&
                !string.Equals(raw, ControlsUri.OriginalString, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            found = true;
            if (!string.Equals(raw, targetUri.OriginalString, StringComparison.OrdinalIgnoreCase))
            {
                dicts[i] = new System.Windows.ResourceDictionary { Source = targetUri };
            }
        }

        if (!found)
        {
            dicts.Add(new System.Windows.ResourceDictionary { Source = targetUri });
        }
    }

    /// <summary>
    /// Appends the dictionary only when no entry has the same Source text, ignoring case. This
    /// makes repeated Initialize calls idempotent.
    /// </summary>
    private static void EnsureDictionary(System.Collections.Generic.IList<System.Windows.ResourceDictionary> dicts, Uri uri)
    {
        if (dicts.Any(d => d.Source is not null && string.Equals(d.Source.OriginalString, uri.OriginalString, StringComparison.OrdinalIgnoreCase)))
        {
            return;
        }

        dicts.Add(new System.Windows.ResourceDictionary { Source = uri });
    }

    /// <summary>
    /// Returns true in the designer or when there is no application. Otherwise it returns true only
    /// when the application has none of the four known color dictionaries, meaning ThemeManager has
    /// not themed it yet.
    /// </summary>
    private static bool ShouldInjectDesignTheme(System.Windows.FrameworkElement element)
    {
        if (DesignerProperties.GetIsInDesignMode(element))
        {
            return true;
        }

        var app = System.Windows.Application.Current;
        if (app is null)
        {
            return true;
        }

        return !ContainsDictionary(app.Resources.MergedDictionaries, DarkColorUri)
            && !ContainsDictionary(app.Resources.MergedDictionaries, LightColorUri)
            && !ContainsDictionary(app.Resources.MergedDictionaries, IndustrialLightColorUri)
            && !ContainsDictionary(app.Resources.MergedDictionaries, IndustrialDarkColorUri);
    }

    private static bool ContainsDictionary(System.Collections.Generic.IEnumerable<System.Windows.ResourceDictionary> dicts, Uri uri)
    {
        return dicts.Any(d => d.Source is not null && string.Equals(d.Source.OriginalString, uri.OriginalString, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Any exception from constructing an Application is swallowed and reported as null. The
    /// created app shuts down only explicitly.
    /// </summary>
    private static System.Windows.Application? EnsureApplication()
    {
        if (System.Windows.Application.Current is not null)
        {
            return System.Windows.Application.Current;
        }

        try
        {
            return new System.Windows.Application { ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown };
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Recurses depth-first over visual children only. A child that is not a FrameworkElement is
    /// skipped together with its whole subtree.
    /// </summary>
    private static void ReplaceInVisualTree(System.Windows.FrameworkElement element, Uri targetUri)
    {
        var count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(element);
        for (var i = 0; i < count; i++)
        {
            if (System.Windows.Media.VisualTreeHelper.GetChild(element, i) is not System.Windows.FrameworkElement child)
            {
                continue;
            }

            if (child.Resources.MergedDictionaries.Count > 0)
            {
                ReplaceColorDict(child.Resources.MergedDictionaries, targetUri);
            }

            ReplaceInVisualTree(child, targetUri);
        }
    }
}
