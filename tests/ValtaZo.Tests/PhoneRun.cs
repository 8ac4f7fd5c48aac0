using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace ValtaZo.Tests
{
    /// <summary>Paths of the built stand-ins, beside this test build.</summary>
    static class Built
    {
        public static readonly string Root = FindRoot();
        static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
        /// <summary>
        /// Dll("Servers") gives Root/stubs/Servers/bin/&lt;Configuration&gt;/net10.0/Servers.dll.
        /// </summary>
        public static string Dll(string project) => Path.Combine(Root, "stubs", project, "bin", Configuration, "net10.0", project + ".dll");
        public static string TempDir()
        {
            // The GUID makes each call's directory distinct; nothing here deletes it afterwards.
            string dir = Path.Combine(Path.GetTempPath(), "valtazo-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "ValtaZo.sln"))) dir = dir.Parent;
            return dir.FullName;
        }
    }

    /// <summary>The backend stand-in on a free loopback port, with its own copy of the data files.</summary>
    sealed class Backend : IDisposable
    {
        public readonly string Data = Built.TempDir();
        public readonly int Port;
        /// <summary>The port the phone's http_proxy names: Port, unless a HoldingProxy stands between.</summary>
        public int ProxyPort;
        readonly Process process;

        public Backend(Action<Backend> prepare = null)
        {
            // The copy comes before prepare, so prepare's Set and Append edit this backend's own
            // files, and the server reads those edits when it starts.
            foreach (var file in Directory.GetFiles(Path.Combine(Built.Root, "stubs", "Servers", "data")))
                File.Copy(file, Path.Combine(Data, Path.GetFileName(file)));
            prepare?.Invoke(this);
            // Port 0 lets the OS pick a free port; the listener is stopped at once so the server
            // can bind the same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // ProxyPort starts equal to Port, so a phone talks straight to the backend unless a
            // HoldingProxy replaces it.
            ProxyPort = Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var a in new[] { Built.Dll("Servers"), "--urls", "http://127.0.0.1:" + Port, "--data", Data }) start.ArgumentList.Add(a);
            process = Process.Start(start);
            // The output is kept only for the startup failure message; reading it asynchronously
            // also keeps the redirected pipes drained.
            var log = new System.Text.StringBuilder();
            process.OutputDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // Up to 150 attempts 100 ms apart, about 15 seconds; the first connection that
            // succeeds returns from the constructor.
            for (int i = 0; i < 150; i++)
            {
                try { using (new TcpClient("127.0.0.1", Port)) return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            // Reached only when no attempt connected; the lock stops the handlers from appending
            // while the message is built.
            lock (log) throw new Exception("the backend stand-in did not start: " + log);
        }

        /// <summary>
        /// Each line beginning with key= becomes key=value and all other lines are kept; with no
        /// such line the file is unchanged. Set(f, "a", "2") turns "a=1" into "a=2" but leaves
        /// "ab=1".
        /// </summary>
        public void Set(string file, string key, string value) =>
            File.WriteAllLines(Path.Combine(Data, file), File.ReadAllLines(Path.Combine(Data, file)).Select(l => l.StartsWith(key + "=") ? key + "=" + value : l));

        public void Append(string file, string line) => File.AppendAllText(Path.Combine(Data, file), line + "\n");

        public void Dispose()
        {
            // Kill(true) ends the whole process tree; the exception thrown when there is nothing
            // to kill is swallowed.
            try { process.Kill(true); } catch (InvalidOperationException) { }
        }
    }

    /// <summary>Passes the phone's requests to the backend; one whose text contains hold waits until Release is set.</summary>
    sealed class HoldingProxy : IDisposable
    {
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Held signals that a matching request arrived; once Release is set it stays set, so later
        /// matches pass straight through.
        /// </summary>
        public readonly ManualResetEventSlim Held = new ManualResetEventSlim(), Release = new ManualResetEventSlim();

        public HoldingProxy(Backend backend, string hold)
        {
            listener.Start();
            // The Phone reads ProxyPort when it starts, so this proxy must exist before the Phone
            // does.
            backend.ProxyPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task.Run(async () =>
            {
                while (true)
                {
                    var phone = await listener.AcceptTcpClientAsync();
                    // Each accepted connection gets its own backend connection: replies are copied
                    // back in the background while this loop forwards the request bytes.
                    _ = Task.Run(async () =>
                    {
                        using (phone)
                        using (var server = new TcpClient("127.0.0.1", backend.Port))
                        {
                            var fromPhone = phone.GetStream();
                            var fromServer = server.GetStream();
                            _ = fromServer.CopyToAsync(fromPhone);
                            var buffer = new byte[65536];
                            int n;
                            while ((n = await fromPhone.ReadAsync(buffer)) > 0)
                            {
                                // The match is made on each read chunk as ASCII text; a held
                                // request waits for Release for at most 60 seconds and is then
                                // forwarded anyway.
                                if (Encoding.ASCII.GetString(buffer, 0, n).Contains(hold)) { Held.Set(); Release.Wait(TimeSpan.FromSeconds(60)); }
                                await fromServer.WriteAsync(buffer.AsMemory(0, n));
                            }
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Release is set first so any held connection is freed before listening stops.
        /// </summary>
        public void Dispose() { Release.Set(); listener.Stop(); }
    }

    /// <summary>The app started by the device stand-in, as the README's start command runs it.</summary>
    sealed class Phone : IDisposable
    {
        /// <summary>
        /// Same text as Login("guest", "guest", true).
        /// </summary>
        public const string GuestLogin = "go winform:<hqselect>0 </hqselect><nxselect>0</nxselect><username>guest</username><pwd>guest</pwd><ischeck>true</ischeck>";
        /// <summary>
        /// remember becomes the ischeck value, "true" or "false".
        /// </summary>
        public static string Login(string user, string pwd, bool remember = false) =>
            "go winform:<hqselect>0 </hqselect><nxselect>0</nxselect><username>" + user + "</username><pwd>" + pwd + "</pwd><ischeck>" + (remember ? "true" : "false") + "</ischeck>";

        /// <summary>The line that shows the login form drawn.</summary>
        public const string FormShown = "[web 3] finished about:blank";

        /// <summary>A phone that has logged in with loginAction and shown waitFor.</summary>
        public static Phone LoggedIn(Backend backend, string loginAction, string waitFor)
        {
            // Waits for the drawn form before sending the login, then for waitFor, so the returned
            // phone is already past login.
            var phone = new Phone(backend);
            phone.WaitFor(FormShown);
            phone.Do(loginAction);
            phone.WaitFor(waitFor);
            return phone;
        }

        public readonly string Home;
        readonly Process process;
        readonly List<string> lines = new List<string>();

        public Phone(Backend backend, string home = null, params string[] firstActions)
        {
            // A separate HOME keeps each phone's Documents apart; passing an earlier phone's Home
            // lets a new phone see the files it left.
            Home = home ?? Built.TempDir();
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Built.Dll("AndroidDevice"));
            start.Environment["HOME"] = Home;
            start.Environment["http_proxy"] = "http://127.0.0.1:" + backend.ProxyPort;
            process = Process.Start(start);
            // A null Data marks the end of a stream and is skipped; stderr lines are tagged so
            // they can be told apart.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add("[stderr] " + e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // firstActions go out right after start, before any output is awaited.
            Do(firstActions);
        }

        public string Documents(string file)
        {
            string path = Path.Combine(Home, "Documents", file);
            // A missing file reads as an empty string.
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        public void Do(params string[] actions)
        {
            foreach (var action in actions) process.StandardInput.WriteLine(action);
            process.StandardInput.Flush();
        }

        /// <summary>
        /// Returns a copy taken under the lock so callers can scan it while the handlers keep
        /// adding.
        /// </summary>
        public List<string> Lines { get { lock (lines) return lines.ToList(); } }

        /// <summary>The index of the first line at or after from that holds text; fails after the wait.</summary>
        public int WaitFor(string text, int from = 0, int seconds = 40)
        {
            // Polls every 100 ms; the returned index can be passed back as from to find a later
            // line.
            var until = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < until)
            {
                var now = Lines;
                for (int i = from; i < now.Count; i++) if (now[i].Contains(text)) return i;
                Thread.Sleep(100);
            }
            // Assert.Fail throws, so the -1 below is never returned.
            Assert.Fail("no line with \"" + text + "\" after line " + from + ":\n" + string.Join("\n", Lines));
            return -1;
        }

        /// <summary>Takes screens of the top page until one shows what shows holds (the first, if it
        /// is null) and gives its lines; fails after the wait.</summary>
        public List<string> Screen(Func<List<string>, bool> shows = null, int seconds = 40)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (true)
            {
                // The count is taken before sending "screen" so an older dump in the log is not
                // matched.
                int from = Lines.Count;
                Do("screen");
                int at = WaitFor("[screen] page ", from);
                int end = WaitFor("[screen] end", at);
                // Keeps the lines from the page header up to, but not including, the end marker,
                // dropping any other output interleaved with them.
                var screen = Lines.Skip(at).Take(end - at).Where(l => l.StartsWith("[screen]")).ToList();
                if (shows == null || shows(screen)) return screen;
                // The deadline is checked only after a screen was taken and rejected, so at least
                // one screen is always taken; each WaitFor inside also has its own 40-second
                // limit.
                if (DateTime.Now > until) Assert.Fail("no screen showed the state; the last:\n" + string.Join("\n", screen));
                Thread.Sleep(200);
            }
        }

        /// <summary>A screen with no loading overlay's label on it.</summary>
        public static bool Loaded(List<string> screen) => !screen.Any(l => l.Contains("] label 正在"));

        /// <summary>A test of a screen: one of its lines ends with text.</summary>
        public static Func<List<string>, bool> Showing(string text) => screen => screen.Any(l => l.EndsWith(text));

        /// <summary>
        /// Counts lines containing text, not occurrences within a line.
        /// </summary>
        public int Count(string text) => Lines.Count(l => l.Contains(text));

        public void Dispose()
        {
            // Asks the app to quit, waits 3 seconds, then kills the tree; any exception is
            // swallowed so disposing a phone that has already exited does not throw.
            try { Do("quit"); if (!process.WaitForExit(3000)) process.Kill(true); } catch (Exception) { }
        }
    }
}
