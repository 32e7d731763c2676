using System.IO;
using Realms;
using Xamarin.Essentials;

namespace Fendenia.Models.Db
{
    /// <summary>
    /// Entry point to the app database: one file in the app's data folder, shared by every thread.
    /// </summary>
    public class RlmDb
    {
        private const string DB_NAME = "fendenia.realm";

        public static Realm getInstance()
        {
            return Realm.GetInstance(Path.Combine(FileSystem.AppDataDirectory, DB_NAME));
        }
    }
}
