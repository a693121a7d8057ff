// Stands in for the WatsonTcp library's TCP client: only what BattleLib/Remote/RTEClient.cs calls.
// Frames: see Framing.cs.
using System;
using System.Net.Sockets;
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

        // Connects at once (throws on failure or after 5 s), tells the owner on a pool thread, then
        // reads frames on a background thread.
        public WatsonTcpClient(string host, int port, Func<bool> serverConnected, Func<bool> serverDisconnected, Func<byte[], bool> messageReceived, bool debug)
        {
            // The debug argument is ignored here, whereas the library's flag turns on its console
            // logging.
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
            if (serverConnected != null)
            {
                Task.Run(serverConnected);
            }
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
                byte[] frame = Framing.Frame(data);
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
                while ((data = Framing.ReadFrame(Stream)) != null)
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
    }
}
