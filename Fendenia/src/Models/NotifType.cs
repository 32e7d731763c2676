namespace Fendenia.Models
{
    /// <summary>
    /// "notif-type" values of the Notification message, as App.ProcessNotifEvent reads them.
    /// </summary>
    public enum NotifType
    {
        SHOW_TOAST = 1,
        OPEN_DELIVERY = 2,
        REFRESH_DELIVERY_LIST = 3,
        OPEN_COLLECTION = 5,
    }
}
