// Stand-in for Syncfusion.Licensing (not served): the app registers its key at start; there is
// nothing to license here, so the call is accepted and the key is neither checked nor kept.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
