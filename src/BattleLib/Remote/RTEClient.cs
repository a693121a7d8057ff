/*
 * Keeps a WatsonTcp connection to a remote command endpoint. It sends commands as UTF-8 JSON of
 * RTECommandDefinition and runs incoming ones by reflection as RTECommand subclasses. Connect
 * builds the client on a worker thread. The server callbacks then set IsConnected, SetAuth sets
 * IsAuth, and each raises OnConnectionEvent. SendCommand does nothing until connected, and a
 * failed send or a disconnect goes through Close so a later Connect can build a new client.
 */
using BattleServer.Core.RTE;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using WatsonTcp;

namespace BattleLib.Remote
{
    public class RTEClient : IDisposable
    {

        public RTEClient(string host, int port)
        {
            Host = host;
            Port = port;
        }

        /// <summary>
        /// A non-null client means an attempt or a live link exists; Connect refuses to run again
        /// until Close sets this back to null.
        /// </summary>
        public WatsonTcpClient TcpClient;

        private string Host;
        private int Port;

        public bool IsAuth { get; private set; }

        private bool _isconnecting;
        public bool IsConnected { get; private set; }

        public enum ConnectionEventEnum
        {
            Disconnected,
            Connected,
            Authenticated,
            MessageReceived,
        }

        public event Action<ConnectionEventEnum> OnConnectionEvent;

        public void SetAuth()
        {
            IsAuth = true;
            OnConnectionEvent?.Invoke(ConnectionEventEnum.Authenticated);
        }

        /// <summary>
        /// Being async void, this returns before the client is built, so callers learn the outcome
        /// only through OnConnectionEvent or IsConnected.
        /// </summary>
        public async void Connect()
        {
            if (TcpClient != null)
                return; //already trying

            if (_isconnecting)
                return;

            if (IsConnected)
                return;

            _isconnecting = true;

            await Task.Run(() =>
            {
                try
                {
                    UnityEngine.Debug.Log("[RTE] connecting to " + Host + ":" + Port);
                    // IsConnected is not set here; it turns true only when the ServerConnected
                    // callback fires.
                    TcpClient = new WatsonTcpClient(Host, Port, ServerConnected, ServerDisconnected, MessageReceived, false);

                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogError(e);
                    IsConnected = false;
                }
                finally
                {
                    _isconnecting = false;
                }

            }
            );
        }

        public async Task<bool> SendCommand(string Command, Dictionary<string, string> Params)
        {
            if (!IsConnected)
                return false;

            // Every command goes out with id 0; Params must be non-null because its Count is
            // logged.
            var c = new RTECommandDefinition(0, Command, Params);
            UnityEngine.Debug.Log("[RTE] Sending " + Command + " with " + Params.Count + " parmas");
            var res = await TcpClient.SendAsync(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(c)));
            // A failed send drops the client through Close, which clears TcpClient so Connect can
            // try again.
            if (!res)
            {
                Close();
            }
            return res;
        }

        private bool MessageReceived(byte[] data)
        {
            OnConnectionEvent?.Invoke(ConnectionEventEnum.MessageReceived);

            bool res = false;
            try
            {
                var s = System.Text.Encoding.UTF8.GetString(data);
                if (!string.IsNullOrEmpty(s))
                {
                    var cmd = JsonConvert.DeserializeObject<RTECommandDefinition>(s);
                    // The command name picks the handler type, e.g. "Auth" resolves to
                    // BattleServer.Core.RTE.Commands.AuthCommand; the checks below accept only a
                    // concrete RTECommand in that namespace with exactly that name.
                    var typeName = cmd.Command + "Command";
                    var type = Type.GetType("BattleServer.Core.RTE.Commands." + typeName);
                    if (type == null
                        || type.IsAbstract
                        || !typeof(RTECommand).IsAssignableFrom(type)
                        || type.Namespace != "BattleServer.Core.RTE.Commands"
                        || type.Name != typeName)
                    {
                        UnityEngine.Debug.LogError("[RTE] unknown command: " + cmd.Command);
                    }
                    else
                    {
                        // Each message gets a fresh handler instance, given its parsed request
                        // before Execute runs against this client.
                        var action = Activator.CreateInstance(type) as RTECommand;
                        action.Request = cmd;
                        res = action.Execute(this);
                    }
                }
                else
                {
                    UnityEngine.Debug.LogError("[RTE] empty message! Len=" + data.Length);
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
                res = false;
            }

            return true;
        }

        private bool ServerConnected()
        {
            UnityEngine.Debug.Log("Server connected");
            IsConnected = true;
            OnConnectionEvent?.Invoke(ConnectionEventEnum.Connected);
            return true;
        }

        private bool ServerDisconnected()
        {
            UnityEngine.Debug.Log("Server disconnected");
            IsConnected = false;
            IsAuth = false;
            OnConnectionEvent?.Invoke(ConnectionEventEnum.Disconnected);
            Close();

            return true;
        }

        public void Close()
        {
            Dispose();
            TcpClient = null;
            IsConnected = false;
            IsAuth = false;
        }

        public async Task<bool> SendAuth(string AuthToken)
        {
            // Sends the token as the single "token" parameter of an Auth command, returning false
            // unsent when not connected.
            return await SendCommand("Auth", new Dictionary<string, string>() { { "token", AuthToken } });
        }

        public void Dispose()
        {
            TcpClient?.Dispose();
        }
    }
}
