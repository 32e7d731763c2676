namespace Fendenia.Utils
{
    /// <summary>
    /// Platform permissions the head declares beside the Xamarin.Essentials ones.
    /// </summary>
    public interface INotificationsPermission
    {
    }

    public interface IExactAlarmPermission
    {
    }

    public interface IBtPermission
    {
    }
}
