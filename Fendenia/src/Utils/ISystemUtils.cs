namespace Fendenia.Utils
{
    /// <summary>
    /// Device and app facts from the platform (DependencyService).
    /// </summary>
    public interface ISystemUtils
    {
        string PlatformName { get; }
        string PlatformVersion { get; }
        int SdkVersion { get; }
        string DeviceUid { get; }
        string AppVersion { get; }
        int AppBuildNumber { get; }
    }
}
