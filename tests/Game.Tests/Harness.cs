// Starts the game-server stand-in and the built game as a player starts them, feeds the game the
// Player's commands and reads what its `screen` shows and what the stand-in received.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    internal static class Built
    {
        // The repository root and the configuration these tests were built with.
        internal static readonly string Root = FindRoot();
        internal static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Game.csproj")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }

        internal static Process Start(string dll, string args, Action<ProcessStartInfo> setup = null)
        {
            var info = new ProcessStartInfo("dotnet", "\"" + dll + "\" " + args)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            setup?.Invoke(info);
            return Process.Start(info);
        }
    }

    internal sealed class StandIn : IDisposable
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly Process process;
        internal readonly string Url;

        internal StandIn()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port;
            string dll = Path.Combine(Built.Root, "stubs", "GameServer", "bin", Built.Configuration, "net10.0", "GameServer.dll");
            process = Built.Start(dll, "--port " + port);
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("listening"))
            {
            }
            if (line == null)
            {
                Assert.Fail("the stand-in did not start: " + process.StandardError.ReadToEnd());
            }
            process.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
        }

        // A starting reply of the stand-in: a file under stubs/GameServer/data.
        internal static string Stored(params string[] path)
        {
            return File.ReadAllText(Path.Combine(Built.Root, "stubs", "GameServer", "data", Path.Combine(path)));
        }

        internal void Reply(string key, string body, int status = 200, string method = null)
        {
            string query = "?status=" + status + (method == null ? string.Empty : "&method=" + method);
            Http.PutAsync(Url + "/standin/reply/" + key + query, new StringContent(body)).Result.EnsureSuccessStatusCode();
        }

        // What the stand-in received on one route (a path, or an RTE command's name).
        internal JsonElement[] Requests(string route)
        {
            string json = Http.GetStringAsync(Url + "/standin/requests").Result;
            return JsonDocument.Parse(json).RootElement.EnumerateArray().Where(r => r.GetProperty("Route").GetString() == route).ToArray();
        }

        // What the stand-in received on a route, once it has received at least that many.
        internal JsonElement[] WaitForRequests(string route, int count = 1)
        {
            var clock = Stopwatch.StartNew();
            JsonElement[] found;
            while ((found = Requests(route)).Length < count)
            {
                Assert.True(clock.Elapsed.TotalSeconds < 20, "fewer than " + count + " requests on " + route);
                Thread.Sleep(100);
            }
            return found;
        }

        // Pushes a real-time command once the game has signed in on the channel.
        internal void Push(string command)
        {
            WaitForRequests("Auth");
            Http.PostAsync(Url + "/standin/push", new StringContent(command)).Result.EnsureSuccessStatusCode();
        }

        public void Dispose()
        {
            process.Kill(true);
            process.WaitForExit();
        }
    }

    internal sealed class GameRun : IDisposable
    {
        private readonly Process process;
        private readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        private readonly StringBuilder output = new StringBuilder();
        private readonly StringBuilder errors = new StringBuilder();
        internal readonly string DataPath;

        internal GameRun(StandIn standIn, string scene, string dataPath = null, params (string Name, string Value)[] settings)
        {
            DataPath = dataPath ?? Directory.CreateTempSubdirectory("game-data").FullName;
            string dll = Path.Combine(Built.Root, "bin", Built.Configuration, "net10.0", "Game.dll");
            process = Built.Start(dll, "--scene " + scene + " --server " + standIn.Url + " --timescale 4", info =>
            {
                info.Environment["UNITY_DATA_PATH"] = DataPath;
                // Places take their night look by the local clock: the game runs at local noon.
                info.Environment["TZ"] = ZoneAt(12);
                foreach (var s in settings)
                {
                    info.Environment[s.Name] = s.Value;
                }
            });
            new Thread(() =>
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    lock (output)
                    {
                        output.AppendLine(line);
                    }
                    lines.Add(line);
                }
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
            process.ErrorDataReceived += (sender, e) =>
            {
                lock (errors)
                {
                    errors.AppendLine(e.Data);
                }
                lock (output)
                {
                    output.AppendLine(e.Data);
                }
            };
            process.BeginErrorReadLine();
        }

        // A TZ value whose local hour is now the given one.
        internal static string ZoneAt(int hour)
        {
            int offset = ((hour - DateTime.UtcNow.Hour) % 24 + 24) % 24;
            offset = offset > 12 ? offset - 24 : offset;
            return "Etc/GMT" + (offset > 0 ? "-" : "+") + Math.Abs(offset);
        }

        // What the game logged as errors.
        internal string Errors
        {
            get
            {
                lock (errors)
                {
                    return errors.ToString();
                }
            }
        }

        // Signs in with a username and password, as the Login screen's button does.
        internal void SignIn(string username = "alexrossi", string password = "segreto1")
        {
            Send("type LoginController.txtUsername " + username);
            Send("type LoginController.txtPassword " + password);
            Send("call LoginController.StartLogin credentials");
        }

        // What the game logged, to standard output and standard error.
        internal string Output
        {
            get
            {
                lock (output)
                {
                    return output.ToString();
                }
            }
        }

        internal void Send(string command)
        {
            process.StandardInput.WriteLine(command);
            process.StandardInput.Flush();
        }

        // What the game shows now: one line an active object (path, then its texts, fields and
        // buttons), each line between two newlines.
        internal string Screen()
        {
            Send("screen");
            var screen = new StringBuilder("\n");
            bool inside = false;
            foreach (string line in lines.GetConsumingEnumerable())
            {
                if (line == "--- screen ---")
                {
                    inside = true;
                    screen.Clear().Append('\n');
                }
                else if (line == "--- end ---" && inside)
                {
                    return screen.ToString();
                }
                else if (inside)
                {
                    screen.AppendLine(line);
                }
            }
            return screen.ToString();
        }

        // Looks at the screen until it shows the text; fails after the given seconds.
        internal string WaitFor(string text, double seconds = 20)
        {
            var clock = Stopwatch.StartNew();
            string screen;
            while (!(screen = Screen()).Contains(text))
            {
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "the screen never showed \"" + text + "\":\n" + screen);
                Thread.Sleep(200);
            }
            return screen;
        }

        // Looks at the screen until it no longer shows the text; fails after the given seconds.
        internal string WaitUntilGone(string text, double seconds = 20)
        {
            var clock = Stopwatch.StartNew();
            string screen;
            while ((screen = Screen()).Contains(text))
            {
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "the screen still shows \"" + text + "\":\n" + screen);
                Thread.Sleep(200);
            }
            return screen;
        }

        // Waits until the game's log shows the text; fails after the given seconds.
        internal void WaitForLog(string text, double seconds = 20)
        {
            var clock = Stopwatch.StartNew();
            while (!Output.Contains(text))
            {
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "the log never showed \"" + text + "\":\n" + Output);
                Thread.Sleep(100);
            }
        }

        // Ends the run as the player does, so the settings are written.
        internal void Quit()
        {
            Send("quit");
            process.WaitForExit(10000);
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill(true);
            }
            process.WaitForExit();
        }
    }
}
