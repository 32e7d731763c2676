// Stand-in for Xamarin.Essentials Launcher and Browser: the address handed to the system is
// recorded in Launcher.Opened (read by the phone host) and printed.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        // Host hook: every address the app opened, oldest first. Lock on it while reading.
        public static readonly List<string> Opened = new List<string>();

        public static Task<bool> CanOpenAsync(Uri uri)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));
            return Task.FromResult(uri.IsAbsoluteUri);
        }

        public static Task OpenAsync(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri)) throw new ArgumentNullException(nameof(uri));
            return OpenAsync(new Uri(uri));
        }

        public static Task OpenAsync(Uri uri)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));
            Record(uri);
            return Task.CompletedTask;
        }

        internal static void Record(Uri uri)
        {
            string text = uri.AbsoluteUri;
            lock (Opened) Opened.Add(text);
            Console.WriteLine("[launcher] " + text);
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred = 0
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            if (string.IsNullOrWhiteSpace(uri)) throw new ArgumentNullException(nameof(uri));
            Launcher.Record(new Uri(uri));
            return Task.CompletedTask;
        }
    }
}
