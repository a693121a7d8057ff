// Stands in for the game server's real-time channel (RTE): TCP 127.0.0.1:6969, frames of the ASCII
// decimal payload length, ':', then the payload (UTF-8 JSON commands).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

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
                while ((data = ReadFrame(stream)) != null)
                {
                    string text = Encoding.UTF8.GetString(data);
                    string command = CommandOf(text);
                    Program.Record(new RecordedRequest { Method = "RTE", Route = command, Query = "", Body = text });
                    if (command == "Auth")
                    {
                        Write(stream, AuthAnswer);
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
                byte[] data = Encoding.UTF8.GetBytes(text);
                byte[] header = Encoding.ASCII.GetBytes(data.Length + ":");
                byte[] frame = new byte[header.Length + data.Length];
                header.CopyTo(frame, 0);
                data.CopyTo(frame, header.Length);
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

        // Reads one frame; null when the stream ends before a new frame starts.
        private static byte[] ReadFrame(Stream stream)
        {
            int length = 0;
            int digits = 0;
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0 && digits == 0)
                {
                    return null;
                }
                if (b == ':' && digits > 0)
                {
                    break;
                }
                if (b < '0' || b > '9' || digits == 9)
                {
                    throw new InvalidDataException("Bad frame header");
                }
                length = length * 10 + (b - '0');
                digits++;
            }
            byte[] data = new byte[length];
            stream.ReadExactly(data, 0, length);
            return data;
        }
    }
}
