/*
 * Android implementation of IFirebaseUtils that records handled exceptions with Firebase
 * Crashlytics as non-fatal reports.
 */
using System;
using Firebase.Crashlytics;
using Fendenia.Utils;

[assembly: Xamarin.Forms.Dependency(typeof(Fendenia.Droid.Utils.FirebaseUtils))]
namespace Fendenia.Droid.Utils
{
    /// <summary>
    /// Reports handled exceptions to Crashlytics.
    /// </summary>
    public class FirebaseUtils : IFirebaseUtils
    {
        public void LogException(Exception ex)
        {
            LogExceptionAndroid(ex);
        }

        public bool IsAvailable()
        {
            // Reports availability unconditionally on Android.
            return true;
        }

        public static void LogExceptionAndroid(Exception ex)
        {
            // A null exception is ignored rather than handed to Crashlytics.
            if (ex == null)
                return;

            // Wraps the .NET exception in a Java Throwable, the type RecordException takes.
            FirebaseCrashlytics.Instance.RecordException(Java.Lang.Throwable.FromException(ex));
        }
    }
}
