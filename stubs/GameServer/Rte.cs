// Stands in for the game server's real-time channel (RTE): TCP 127.0.0.1:6969, frames as the game's
// WatsonTcp stand-in sends them (stubs/WatsonTcp/Framing.cs) carrying UTF-8 JSON commands.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using WatsonTcp;

namespace GameServer
{
    public static class Rte
    {
        public const int Port = 6969;

        private const string AuthAnswer = "{\"Number\":0,\"Command\":\"Auth\",\"Params\":{\"msg\":\"ok\"}}";

        private static readonly List<NetworkStream> Clients = new List<NetworkStream>();

        public static void Start()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            Thread accept = new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    client.NoDelay = true;
                    Thread reader = new Thread(() => Serve(client));
                    reader.IsBackground = true;
                    reader.Start();
                }
            });
            accept.IsBackground = true;
            accept.Start();
        }

        // Sends the text as one frame to every connected client; gives how many it reached.
        public static int Push(string text)
        {
            List<NetworkStream> clients;
            lock (Clients)
            {
                clients = new List<NetworkStream>(Clients);
            }
            int sent = 0;
            foreach (NetworkStream stream in clients)
            {
                if (Write(stream, text))
                {
                    sent++;
                }
            }
            return sent;
        }

        private static void Serve(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            lock (Clients)
            {
                Clients.Add(stream);
            }
            try
            {
                byte[] data;
                while ((data = Framing.ReadFrame(stream)) != null)
                {
                    string text = Encoding.UTF8.GetString(data);
                    string command = CommandOf(text);
                    Program.Record(new RecordedRequest { Method = "RTE", Route = command, Query = "", Body = text });
                    if (command == "Auth")
                    {
                        // A reply stored for "Auth" takes the answer's place; an empty one leaves it unanswered.
                        string answer = Program.FindReply("Auth", "RTE")?.Body ?? AuthAnswer;
                        if (answer.Length > 0)
                        {
                            Write(stream, answer);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            lock (Clients)
            {
                Clients.Remove(stream);
            }
            client.Close();
        }

        private static string CommandOf(string text)
        {
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(text))
                {
                    JsonElement command;
                    if (doc.RootElement.ValueKind == JsonValueKind.Object && doc.RootElement.TryGetProperty("Command", out command))
                    {
                        return command.ToString();
                    }
                }
            }
            catch (JsonException)
            {
            }
            return "";
        }

        private static bool Write(NetworkStream stream, string text)
        {
            try
            {
                byte[] frame = Framing.Frame(Encoding.UTF8.GetBytes(text));
                lock (stream)
                {
                    stream.Write(frame, 0, frame.Length);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
