/*
 * Forwards exceptions to a platform IFirebaseUtils resolved from DependencyService under a type
 * lock, retrying the lookup while it is still null. Any failure while logging is swallowed,
 * including when no implementation is registered.
 */
using System;
using Xamarin.Forms;

namespace Fendenia.Utils
{
    public interface IFirebaseUtils
    {
        void LogException(Exception ex);
        bool IsAvailable();
    }

    public class FirebaseExceptionLogger
    {
        static IFirebaseUtils logger;

        static IFirebaseUtils GetInstance()
        {
            IFirebaseUtils ret;
            lock (typeof(FirebaseExceptionLogger))
            {
                if (logger == null)
                {
                    logger = DependencyService.Get<IFirebaseUtils>();
                }
                ret = logger;
            }
            return ret;
        }

        public static void LogException(Exception ex)
        {
            try
            {
                GetInstance().LogException(ex);
            }
            catch
            {
            }
        }
    }
}
