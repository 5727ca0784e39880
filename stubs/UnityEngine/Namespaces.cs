// Stand-in for Unity namespaces that src only names in a `using` (Assertions, SocialPlatforms), and Rendering's SplashScreen.
namespace UnityEngine.Assertions
{
    internal static class NamespaceAnchor { }
}

namespace UnityEngine.SocialPlatforms
{
    internal static class NamespaceAnchor { }
}

namespace UnityEngine.Rendering
{
    public static class SplashScreen
    {
        /// <summary>No splash screen is shown here, so it has always finished.</summary>
        public static bool isFinished => true;
    }
}
