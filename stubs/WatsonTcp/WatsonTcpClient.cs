// Stands in for the WatsonTcp library's TCP client: only what BattleLib/Remote/Program.cs calls.
// Frames in both directions are the ASCII decimal payload length, ':', then the payload bytes.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WatsonTcp
{
    public class WatsonTcpClient : IDisposable
    {
        private readonly TcpClient Client;
        private readonly NetworkStream Stream;
        private readonly Func<bool> ServerDisconnected;
        private readonly Func<byte[], bool> MessageReceived;
        private readonly object SendLock = new object();
        private int Closed;

        // Connects at once (throws on failure or after 5 s), then reads frames on a background thread.
        public WatsonTcpClient(string host, int port, Func<bool> serverConnected, Func<bool> serverDisconnected, Func<byte[], bool> messageReceived, bool debug)
        {
            ServerDisconnected = serverDisconnected;
            MessageReceived = messageReceived;
            Client = new TcpClient();
            try
            {
                Task connect = Client.ConnectAsync(host, port);
                if (Task.WhenAny(connect, Task.Delay(5000)).Result != connect)
                {
                    throw new TimeoutException("Timeout connecting to " + host + ":" + port);
                }
                connect.GetAwaiter().GetResult();
            }
            catch
            {
                Client.Dispose();
                throw;
            }
            Client.NoDelay = true;
            Stream = Client.GetStream();
            serverConnected?.Invoke();
            Thread reader = new Thread(ReceiveLoop);
            reader.IsBackground = true;
            reader.Start();
        }

        public Task<bool> SendAsync(byte[] data)
        {
            return Task.Run(() => Send(data));
        }

        public void Dispose()
        {
            if (Interlocked.Exchange(ref Closed, 1) == 0)
            {
                Client.Close();
            }
        }

        private bool Send(byte[] data)
        {
            try
            {
                byte[] header = Encoding.ASCII.GetBytes(data.Length + ":");
                byte[] frame = new byte[header.Length + data.Length];
                header.CopyTo(frame, 0);
                data.CopyTo(frame, header.Length);
                lock (SendLock)
                {
                    Stream.Write(frame, 0, frame.Length);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void ReceiveLoop()
        {
            try
            {
                byte[] data;
                while ((data = ReadFrame(Stream)) != null)
                {
                    try
                    {
                        MessageReceived?.Invoke(data);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
            // The connection ended by itself (not by Dispose): close it and tell the owner once.
            if (Interlocked.Exchange(ref Closed, 1) == 0)
            {
                Client.Close();
                ServerDisconnected?.Invoke();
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
