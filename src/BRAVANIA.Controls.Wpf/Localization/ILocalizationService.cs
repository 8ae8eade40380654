/*
 * Defines the supported UI languages and a contract for translated text, looked up by key or by
 * category and key with an optional default, plus switching language with a change event, loading
 * and exporting language files, and registering translations or assembly resources under a prefix.
 */
using System.Reflection;

namespace BRAVANIA.Controls.Wpf.Localization;

public enum Language
{
    zh_CN,
    zh_TW,
    en_US,
    ja_JP,
    ko_KR,
    vi_VN,
    th_TH
}

public interface ILocalizationService
{
    Language CurrentLanguage { get; }

    void SetLanguage(Language language);

    string GetText(string key, string? defaultValue = null);

    string GetText(string category, string key, string? defaultValue = null);

    void LoadLanguageFiles();

    void RegisterTranslation(string key, Language language, string value);

    void ExportLanguageFile(string category, string filePath);

    void RegisterResourceProvider(string prefix, Assembly assembly);

    void RegisterResourceProviders(string prefix, Assembly assembly);

    event EventHandler<Language>? LanguageChanged;
}
