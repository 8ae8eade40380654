// Stand-in for Syncfusion's licence service (the paid Syncfusion.Licensing package is not served here).
// A licence stand-in always refuses: RegisterLicense registers no key, whatever it is given.
namespace Syncfusion.Licensing;

public static class SyncfusionLicenseProvider
{
    /// <summary>Refuses every key: nothing is registered.</summary>
    public static void RegisterLicense(string licenseKey)
    {
    }
}
