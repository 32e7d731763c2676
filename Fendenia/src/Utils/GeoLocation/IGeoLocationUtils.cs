namespace Fendenia.Utils.GeoLocation
{
    /// <summary>
    /// Device location service state (DependencyService).
    /// </summary>
    public interface IGeoLocationUtils
    {
        bool IsGeoLocationEnabled();
        void OpenGeoLocationSettings();
    }
}
