// Stand-in for the game's platform layer: the local user's platform id.
namespace Splatform
{
    public struct PlatformUserID { }

    public class PlatformUser
    {
        public PlatformUserID PlatformUserID { get; }
    }

    public class DistributionPlatform
    {
        public PlatformUser LocalUser { get; } = new PlatformUser();
    }

    public static class PlatformManager
    {
        public static DistributionPlatform DistributionPlatform { get; } = new DistributionPlatform();
    }
}
