/*
 * Runs the phone host as a dotnet child process and drives it as a text console through its
 * standard input and output. Each command is answered by output lines ending with a line holding
 * only the prompt, and ReadToPrompt collects them from a queue fed by the output reader. The
 * server process starts lazily on first need, from either ServerUrl or the first phone. Its
 * address and the shared settings reach every child through FENDENIA_* environment variables.
 * Found and Saved build on the constructor to reach a saved municipality, and Dispose ends the
 * phone and removes its data folder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Fendenia.Tests
{
    /// <summary>
    /// The phone host (stubs/Phone) as a child process on a fresh data folder, talking to the
    /// server replacement (stubs/FendeniaServer, started once per test run).
    /// </summary>
    public sealed class PhoneRun : IDisposable
    {
        // tests/Fendenia.Tests/bin/<Configuration>/net10.0/
        static readonly DirectoryInfo Bin = new DirectoryInfo(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory));
        /// <summary>
        /// Five levels up from bin/&lt;Configuration&gt;/net10.0 under tests/Fendenia.Tests is the
        /// repository root.
        /// </summary>
        static readonly string Root = Bin.Parent.Parent.Parent.Parent.Parent.FullName;
        /// <summary>
        /// Lazy, so the server starts once, whichever caller needs its port first.
        /// </summary>
        static readonly Lazy<int> ServerPort = new Lazy<int>(StartServer);

        /// <summary>The server replacement's address (started on first use).</summary>
        public static string ServerUrl => "http://127.0.0.1:" + ServerPort.Value;

        readonly Process _phone;
        /// <summary>
        /// Filled from the phone's output thread and drained by ReadToPrompt; CompleteAdding marks
        /// the end of output.
        /// </summary>
        readonly BlockingCollection<string> _lines = new BlockingCollection<string>();

        public PhoneRun()
        {
            // A new folder for each run, so no phone state carries over between tests.
            DataDir = Path.Combine(Path.GetTempPath(), "fendenia-phone-" + Guid.NewGuid().ToString("N"));
            _phone = Start("Phone", "--data", DataDir, "--fresh");
            // A null line means output has ended; completing the queue makes the next ReadToPrompt
            // fail at once instead of waiting out its deadline.
            _phone.OutputDataReceived += (s, e) => { if (e.Data == null) _lines.CompleteAdding(); else _lines.Add(e.Data); };
            _phone.BeginOutputReadLine();
            // The phone is ready only once the first prompt appears, and everything printed before
            // it is kept in Startup.
            Startup = ReadToPrompt();
        }

        public string DataDir { get; }
        public string Startup { get; }

        /// <summary>Runs a phone command; returns its output (up to the "> " line).</summary>
        public string Send(string command)
        {
            _phone.StandardInput.WriteLine(command);
            _phone.StandardInput.Flush();
            return ReadToPrompt();
        }

        /// <summary>Runs the command on the nth numbered screen line holding the text (then the argument).</summary>
        public string Do(string command, string text, string arg = "", int nth = 0)
        {
            string screen = Send("screen");
            var line = screen.Split('\n').Where(l => l.Contains(text) && char.IsDigit(l.TrimStart().FirstOrDefault())).Skip(nth).FirstOrDefault()
                ?? throw new InvalidOperationException($"no {text} on screen:\n{screen}");
            // TrimEnd drops the trailing space when arg is empty.
            return Send($"{command} {line.Trim().Split(' ')[0]} {arg}".TrimEnd());
        }

        /// <summary>Taps the first item on screen whose line contains the text.</summary>
        public string Tap(string text) => Do("tap", text);

        /// <summary>A fresh phone past the tutorial, with the municipality found by GPS at the
        /// position ("off": no location).</summary>
        public static PhoneRun Found(string position)
        {
            var phone = new PhoneRun();
            phone.Tap("\"Salta\"");
            phone.Send("location " + position);
            phone.Tap("zebra_white");
            phone.Send("wait");
            return phone;
        }

        /// <summary>Found, then Procedi: a municipality with neither zones nor addresses is saved
        /// and the Shell opens.</summary>
        public static PhoneRun Saved(string position)
        {
            var phone = Found(position);
            phone.Tap("\"Procedi\"");
            phone.Send("wait");
            return phone;
        }

        string ReadToPrompt()
        {
            var output = new StringBuilder();
            // One 90-second deadline covers the whole reply, not each line.
            var deadline = DateTime.UtcNow.AddSeconds(90);
            while (true)
            {
                var left = deadline - DateTime.UtcNow;
                if (left <= TimeSpan.Zero || !_lines.TryTake(out var line, left))
                    throw new TimeoutException("no prompt from the phone; its output:\n" + output);
                // Only a line that is exactly the prompt ends the reply, and that line is not
                // included.
                if (line == "> ")
                    return output.ToString();
                output.AppendLine(line);
            }
        }

        public void Dispose()
        {
            try
            {
                // quit is sent and input closed first; after 15 seconds the process tree is
                // killed. Errors here are ignored, since the process may already be gone.
                _phone.StandardInput.WriteLine("quit");
                _phone.StandardInput.Close();
                if (!_phone.WaitForExit(15000))
                    _phone.Kill(true);
            }
            catch (Exception) { }
            // Only IOException is ignored when the data folder is deleted.
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }

        // dotnet stubs/<project>/bin/<Configuration>/net10.0/<project>.dll with the FENDENIA_* settings.
        static Process Start(string project, params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            // The dll comes from the same configuration and framework folders as this test build.
            start.ArgumentList.Add(Path.Combine(Root, "stubs", project, "bin", Bin.Parent.Name, Bin.Name, project + ".dll"));
            args.ToList().ForEach(start.ArgumentList.Add);
            // The phone gets the server's port; any other project reads its own port from args[1],
            // as StartServer passes --port N.
            string url = "http://127.0.0.1:" + (project == "Phone" ? ServerPort.Value : int.Parse(args[1]));
            var settings = new Dictionary<string, string>
            {
                ["FENDENIA_API_URL"] = url, ["FENDENIA_PLACES_URL"] = url + "/places",
                ["FENDENIA_API_PROTO_TYPE"] = "application/x-protobuf", ["FENDENIA_API_JSON_TYPE"] = "application/json",
                ["FENDENIA_API_GZIP"] = "gzip", ["FENDENIA_API_DEFLATE"] = "deflate",
                ["FENDENIA_API_HEADER_NAME"] = "X-Fendenia-App", ["FENDENIA_API_HEADER_VALUE"] = "fendenia-local",
                ["FENDENIA_SERVER_DATA_DIR"] = Path.Combine(Path.GetTempPath(), "fendenia-server-" + Process.GetCurrentProcess().Id),
            };
            // Every child gets the same settings, including a server data folder named after this
            // test process.
            foreach (var kv in settings)
                start.Environment[kv.Key] = kv.Value;
            return Process.Start(start);
        }

        static int StartServer()
        {
            // Binding port 0 lets the OS pick a free port, which is then released for the server
            // to take.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var server = Start("FendeniaServer", "--port", port.ToString());
            // An empty handler still drains the server's output, so a full pipe cannot block it.
            server.OutputDataReceived += (s, e) => { };
            server.BeginOutputReadLine();
            // The server and its process tree are killed when the test process exits.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { server.Kill(true); } catch (Exception) { } };
            var deadline = DateTime.UtcNow.AddSeconds(120);
            while (true)
            {
                try
                {
                    // The server counts as ready as soon as a connection succeeds, and the client
                    // is closed right away.
                    using (new TcpClient("127.0.0.1", port))
                        return port;
                }
                catch (SocketException) when (DateTime.UtcNow < deadline && !server.HasExited)
                {
                    // Retries every 200 ms. Once the 120-second deadline passes or the server has
                    // exited, the filter no longer matches and the SocketException propagates.
                    System.Threading.Thread.Sleep(200);
                }
            }
        }
    }
}
