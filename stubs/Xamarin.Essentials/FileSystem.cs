// Stand-in for Xamarin.Essentials FileSystem: the app's private data folder on this machine.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        // FENDENIA_DATA_DIR if set, else ~/.local/share/fendenia; created when missing.
        public static string AppDataDirectory
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("FENDENIA_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    string home = Environment.GetFolderPath(
                        Environment.SpecialFolder.UserProfile, Environment.SpecialFolderOption.DoNotVerify);
                    dir = Path.Combine(home, ".local", "share", "fendenia");
                }
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }
}
