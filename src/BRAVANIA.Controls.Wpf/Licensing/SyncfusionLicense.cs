/*
 * Registers the Syncfusion license key once per process. EnsureRegistered reads the key through a
 * lazy property that asks ProvideKey for it and caches the result. A blank result skips
 * registration.
 */
using Syncfusion.Licensing;

namespace BRAVANIA.Controls.Wpf
{
    /// <summary>
    /// BRAVANIA 統一管理 Syncfusion 授權金鑰註冊。
    /// </summary>
    public static class SyncfusionLicense
    {
        private static bool _registered;
        private static string? _key;

        /// <summary>
        /// The key is computed on first read. A null from ProvideKey is stored as empty, so later
        /// reads skip ProvideKey.
        /// </summary>
        private static string Key
        {
            get
            {
                if (_key is not null)
                    return _key;

                string? key = null;
                ProvideKey(ref key);
                _key = key ?? string.Empty;
                return _key;
            }
        }

        private static void ProvideKey(ref string? key)
        {
            key = "YOUR-SYNCFUSION-LICENSE-KEY";
        }

        /// <summary>
        /// 確保 Syncfusion 授權已註冊（只執行一次）。
        /// </summary>
        public static void EnsureRegistered()
        {
            if (_registered)
                return;

            // The flag is set before the key is read, so a blank key is never retried.
            _registered = true;
            string key = Key;
            if (string.IsNullOrWhiteSpace(key))
                return;

            SyncfusionLicenseProvider.RegisterLicense(key);
        }
    }
}
