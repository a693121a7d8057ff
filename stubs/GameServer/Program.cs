// Stands in for the game server: answers each HTTP route with a stored reply (files in data/, or set
// at run time through /standin/reply), records what it receives, and runs the real-time channel (Rte.cs).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace GameServer
{
    public class RecordedRequest
    {
        public string Method { get; set; }
        public string Route { get; set; }
        public string Query { get; set; }
        public string AuthToken { get; set; }
        public string Body { get; set; }
    }

    public class Reply
    {
        public string Body;
        public int Status = 200;
    }

    public static class Program
    {
        private static readonly List<RecordedRequest> Requests = new List<RecordedRequest>();

        // Replies set at run time, by "METHOD key" or "* key" for any method.
        private static readonly Dictionary<string, Reply> Replies = new Dictionary<string, Reply>();

        private static string DataDir;

        public static int Main(string[] args)
        {
            int port = 12350;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length)
                {
                    port = int.Parse(args[++i]);
                }
                else if (args[i] == "--data" && i + 1 < args.Length)
                {
                    DataDir = Path.GetFullPath(args[++i]);
                }
                else
                {
                    Console.Error.WriteLine("usage: GameServer [--port 12350] [--data DIR]");
                    return 1;
                }
            }
            DataDir = DataDir ?? FindDataDir();
            if (DataDir == null || !Directory.Exists(DataDir))
            {
                Console.Error.WriteLine("error: data folder not found; use --data DIR");
                return 1;
            }

            HttpListener http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            try
            {
                Rte.Start();
                http.Start();
            }
            catch (Exception e) when (e is SocketException || e is HttpListenerException)
            {
                Console.Error.WriteLine("error: cannot listen on 127.0.0.1:" + (e is SocketException ? Rte.Port : port) + ": " + e.Message);
                return 1;
            }
            Console.WriteLine("listening on http://127.0.0.1:" + port);
            while (true)
            {
                HttpListenerContext context = http.GetContext();
                Task.Run(() => Handle(context));
            }
        }

        public static void Record(RecordedRequest request)
        {
            lock (Requests)
            {
                Requests.Add(request);
            }
        }

        // Walks up from the program's folder to the folder holding GameServer.csproj and data/.
        private static string FindDataDir()
        {
            for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                foreach (string candidate in new[] { dir.FullName, Path.Combine(dir.FullName, "stubs", "GameServer") })
                {
                    if (File.Exists(Path.Combine(candidate, "GameServer.csproj")) && Directory.Exists(Path.Combine(candidate, "data")))
                    {
                        return Path.Combine(candidate, "data");
                    }
                }
            }
            return null;
        }

        private static void Handle(HttpListenerContext context)
        {
            try
            {
                HttpListenerRequest request = context.Request;
                string method = request.HttpMethod.ToUpperInvariant();
                string path = Uri.UnescapeDataString(request.Url.AbsolutePath);
                string query = request.Url.Query.StartsWith("?") ? request.Url.Query.Substring(1) : request.Url.Query;
                string body;
                using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                Reply reply;
                if (path.StartsWith("/standin/"))
                {
                    reply = HandleStandIn(method, path.Substring("/standin/".Length), request.QueryString, body);
                }
                else
                {
                    Record(new RecordedRequest { Method = method, Route = path, Query = query, AuthToken = request.Headers["AuthToken"], Body = body });
                    reply = FindReply(path.TrimStart('/'), method) ?? new Reply { Body = "", Status = 404 };
                }
                Send(context, reply);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("error: " + e.Message);
                try
                {
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        private static Reply HandleStandIn(string method, string route, NameValueCollection query, string body)
        {
            if (method == "PUT" && route.StartsWith("reply/") && route.Length > "reply/".Length)
            {
                Reply reply = new Reply { Body = body };
                if (query["status"] != null)
                {
                    reply.Status = int.Parse(query["status"]);
                }
                string forMethod = query["method"] != null ? query["method"].ToUpperInvariant() : "*";
                lock (Replies)
                {
                    Replies[forMethod + " " + route.Substring("reply/".Length)] = reply;
                }
                return new Reply { Body = "" };
            }
            if (method == "GET" && route == "requests")
            {
                lock (Requests)
                {
                    return new Reply { Body = JsonSerializer.Serialize(Requests) };
                }
            }
            if (method == "POST" && route == "push")
            {
                return new Reply { Body = "{\"clients\":" + Rte.Push(body) + "}" };
            }
            return new Reply { Body = "", Status = 404 };
        }

        // For the key, then each shorter prefix: the reply for the request's method, then for any method.
        internal static Reply FindReply(string key, string method)
        {
            while (key.Length > 0)
            {
                Reply reply = Find(key, method) ?? Find(key, "*");
                if (reply != null)
                {
                    return reply;
                }
                int slash = key.LastIndexOf('/');
                key = slash < 0 ? "" : key.Substring(0, slash);
            }
            return null;
        }

        // A reply set at run time wins over the files data/<key>[.<METHOD>][.json], read at each request.
        private static Reply Find(string key, string method)
        {
            lock (Replies)
            {
                Reply reply;
                if (Replies.TryGetValue(method + " " + key, out reply))
                {
                    return reply;
                }
            }
            if (Array.IndexOf(key.Split('/'), "..") >= 0)
            {
                return null;
            }
            string file = Path.Combine(DataDir, key) + (method == "*" ? "" : "." + method);
            foreach (string name in new[] { file, file + ".json" })
            {
                if (File.Exists(name))
                {
                    return new Reply { Body = File.ReadAllText(name) };
                }
            }
            return null;
        }

        private static void Send(HttpListenerContext context, Reply reply)
        {
            HttpListenerResponse response = context.Response;
            byte[] data = Encoding.UTF8.GetBytes(reply.Body);
            string trimmed = reply.Body.TrimStart();
            bool json = trimmed.StartsWith("{") || trimmed.StartsWith("[");
            response.StatusCode = reply.Status;
            response.ContentType = json ? "application/json; charset=utf-8" : "text/plain; charset=utf-8";
            string accept = context.Request.Headers["Accept-Encoding"];
            if (accept != null && accept.Contains("gzip"))
            {
                using (MemoryStream packed = new MemoryStream())
                {
                    using (GZipStream gzip = new GZipStream(packed, CompressionLevel.Fastest))
                    {
                        gzip.Write(data, 0, data.Length);
                    }
                    data = packed.ToArray();
                }
                response.AddHeader("Content-Encoding", "gzip");
            }
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
            response.Close();
        }
    }
}
