// Stand-in for the ad service's SDK: a plain, empty banner control and an app registration
// that does nothing. No ad network is reached.
namespace YoumiAd.WM
{
    public class AdControl : System.Windows.Forms.Control
    {
    }
}

namespace YoumiAd.WM.Net
{
    public static class AdManager
    {
        public static void SetAppInfo(string appId, string appSecret, bool testMode, int refreshInterval)
        {
        }
    }
}
