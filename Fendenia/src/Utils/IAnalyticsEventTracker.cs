namespace Fendenia.Utils
{
    /// <summary>
    /// Analytics events sent by the platform (DependencyService).
    /// </summary>
    public interface IAnalyticsEventTracker
    {
        void SendScreenEvent(string screenName);
        void SendMsgReadEvent(string screenName, int commId);
        void SendGenericReadEvent(string screenName, int genericId);
        void SendLangEvent(string screenName);
        void SendPoiSelectedEvent(string screenName, int poiId);
    }
}
