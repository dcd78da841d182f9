// Stand-in for the Unity engine: QualitySettings, RenderSettings, Caching and Network as plain state.
// Nothing is rendered and nothing is cached; Network has no peers, so Network.Instantiate acts as a lone host
// and makes the object locally.
namespace UnityEngine
{
    public static class QualitySettings
    {
        // The project's quality levels, one per level of the game's QualitySettingsConfig.DeviceQuality.
        static readonly string[] s_names = { "Low", "Medium", "High", "VeryHigh" };
        static int s_level = 2;

        public static string[] names => (string[])s_names.Clone();
        public static float shadowDistance { get; set; } = 150f;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            if (index >= 0 && index < s_names.Length) s_level = index;
        }
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static float fogStartDistance { get; set; } = 0f;
        public static float fogEndDistance { get; set; } = 300f;
        public static float ambientIntensity { get; set; } = 1f;
    }

    public static class Caching
    {
        public static bool ready => true;
        public static long maximumAvailableDiskSpace { get; set; } = 4L * 1024 * 1024 * 1024;
        public static int expirationDelay { get; set; } = 150 * 24 * 60 * 60;
        public static long spaceOccupied => 0L;

        // Nothing is ever downloaded into a cache here, so no version is cached.
        public static bool IsVersionCached(string url, Hash128 hash) => false;
    }

    public sealed class Network
    {
        public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
            => Object.Instantiate(prefab, position, rotation);
    }
}
