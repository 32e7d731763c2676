// Stand-in for the Android device: the program's start. It starts the app as Android would (see
// PhoneHost), then reads the phone's commands from standard input, runs each on the main thread
// and prints what the phone shows, followed by a line "> " once the command is done.
//
//   dotnet Phone.dll [--data DIR] [--fresh]
//
// --data DIR (or FENDENIA_DATA_DIR): the app's data folder; --fresh empties it first.
// `restart` (and `boot`) ends the app's process and starts a new one on the same data: a child
// process of this program, which gets the following commands and whose exit code this one returns.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.OS;

namespace Phone
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int dataArg = Array.IndexOf(args, "--data");
            string data = dataArg >= 0 && dataArg + 1 < args.Length ? args[dataArg + 1] : Environment.GetEnvironmentVariable("FENDENIA_DATA_DIR");
            if (!string.IsNullOrEmpty(data))
            {
                data = Path.GetFullPath(data);
                if (args.Contains("--fresh") && Directory.Exists(data))
                    Directory.Delete(data, true);
                Directory.CreateDirectory(data);
                // Set before anything of the app reads it.
                Environment.SetEnvironmentVariable("FENDENIA_DATA_DIR", data);
            }
            else if (args.Contains("--fresh"))
            {
                Console.Error.WriteLine("--fresh needs --data DIR or FENDENIA_DATA_DIR");
                return 2;
            }

            Looper.PrepareMainLooper();
            var phone = new PhoneHost();
            phone.Start();
            Console.WriteLine("> ");

            Process child = null;
            var done = new AutoResetEvent(false);
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    if (child != null)
                    {
                        child.StandardInput.WriteLine(line);
                        child.StandardInput.Flush();
                        continue;
                    }
                    string command = line;
                    new Handler(Looper.MainLooper).Post(() =>
                    {
                        phone.Execute(command);
                        if (!phone.Finished)
                        {
                            Console.WriteLine("> ");
                            done.Set();
                        }
                    });
                    done.WaitOne();
                }
                if (child != null)
                    child.StandardInput.Close();
                else
                    new Handler(Looper.MainLooper).Post(() => phone.Execute("quit"));
            }) { IsBackground = true };
            reader.Start();

            while (!phone.Finished)
                phone.Pump(TimeSpan.FromMilliseconds(200));
            if (!phone.RestartRequested)
                return 0;

            // The new process takes over: this one forwards the input and returns its exit code.
            var start = new ProcessStartInfo(Environment.ProcessPath) { RedirectStandardInput = true, UseShellExecute = false };
            if (Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet")
                start.ArgumentList.Add(Assembly.GetExecutingAssembly().Location);
            foreach (var arg in args.Where(a => a != "--fresh"))
                start.ArgumentList.Add(arg);
            child = Process.Start(start);
            done.Set();
            child.WaitForExit();
            return child.ExitCode;
        }
    }
}
