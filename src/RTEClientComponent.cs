/*
 * Wraps a remote real-time client in a Unity component. Reconnect builds the client once from
 * ApiHost, then starts a coroutine that connects, sends the shared Server's auth token through
 * Login, and waits for the Authenticated state. The client's connection events pass through
 * RTE_OnConnectionEvent, which records each state except MessageReceived in CurrentState and
 * re-raises the event. The coroutine polls that recorded state to decide when to retry. Close and
 * the disable and destroy hooks end the loop by clearing isResuming and closing the channel.
 */
using UnityEngine;
using System.Collections;
using System.Net;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using BattleLib.Remote;
using System;

public class RTEClientComponent : MonoBehaviour
{
    public RTEClient RTE { get; private set; }
    public event Action<RTEClient.ConnectionEventEnum> OnConnectionEvent;
    public RTEClient.ConnectionEventEnum CurrentState { get; private set; }
    public string ApiHost { get; set; }

    /// <summary>
    /// Does nothing until Reconnect has created the client; the token is read from the shared
    /// Server at the moment of the call.
    /// </summary>
    public void Login()
    {
        if (RTE != null) {
            RTE.SendAuth(ServerScript.Server.AuthToken);
        }
    }

    public void Close()
    {
        // Clearing the flag keeps the outer loop of ReconnectInBackground from starting another
        // round.
        isResuming = false;
        if (RTE != null) {
            RTE.Close();
        }
        CurrentState = RTEClient.ConnectionEventEnum.Disconnected;
    }

    public void Reconnect()
    {
        // Each missing prerequisite (server, token or host) turns the call into a silent no-op, so
        // it can simply be called again once they exist.
        if (ServerScript.Server == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(ServerScript.Server.AuthToken))
        {
            return;
        }

        if (string.IsNullOrEmpty(ApiHost))
        {
            return;
        }

        if (RTE == null)
        {
            Debug.Log("[RTE] Starting .. ");
            int lastIndexOfPrefix = ApiHost.LastIndexOf(":");
            int port = 6969;
            string ipOrAddress = ApiHost;
            if (lastIndexOfPrefix > 0)
            {
                ipOrAddress = ApiHost.Substring(0, lastIndexOfPrefix).Substring(ApiHost.IndexOf("//")+2);
                IPAddress ip;
                if (!IPAddress.TryParse(ipOrAddress, out ip))
                {
                    // A name that is not an IP literal is resolved through DNS and the first
                    // returned address is used; the IPv6 loopback is then mapped to the IPv4 one.
                    ipOrAddress = Dns.GetHostEntry(ipOrAddress).AddressList.First().ToString();
                }
                else
                {
                    ipOrAddress = ip.ToString();
                }
                if (ipOrAddress == "::1")
                {
                    ipOrAddress = "127.0.0.1";
                }
            }
            // The client and its event subscription are created only on the first successful call;
            // later calls reuse them, so the handler is not attached twice.
            RTE = new RTEClient(ipOrAddress, port);
            RTE.OnConnectionEvent += RTE_OnConnectionEvent;
        }

        // The isResuming guard stops a second loop from starting while one runs.
        if (!RTE.IsConnected)
        {
            // Started by name so that OnDisable and OnDestroy can stop it with the same string.
            StartCoroutine("ReconnectInBackground");
        }
    }

    void OnDisable()
    {
        // Stopping the loop before Close keeps it from calling Connect again on the closed client.
        StopCoroutine("ReconnectInBackground");
        Close();
    }

    void OnDestroy()
    {
        StopCoroutine("ReconnectInBackground");
        Close();
    }

    public bool IsConnected()
    {
        if(RTE == null)
        {
            return false;
        }

        return RTE.IsConnected;
    }

    public bool IsConnectedAndAuth()
    {
        if (RTE == null)
        {
            return false;
        }

        return RTE.IsConnected && RTE.IsAuth;
    }

    private void RTE_OnConnectionEvent(RTEClient.ConnectionEventEnum state)
    {
        // MessageReceived is traffic rather than a connection state, so it leaves CurrentState,
        // which the reconnect loop relies on, untouched; subscribers still receive every event.
        if (state != RTEClient.ConnectionEventEnum.MessageReceived)
        {
            this.CurrentState = state;
        }

        if (this.OnConnectionEvent != null)
        {
            this.OnConnectionEvent(state);
        }
    }

    private bool isResuming = false;
    IEnumerator ReconnectInBackground()
    {
        if (isResuming)
        {
            Debug.Log("[RTE] yield");
            yield break;
        }

        try
        {
            // The flag is set inside the try, so the finally block resets it however the iterator
            // ends, and a later Reconnect can start a fresh loop.
            isResuming = true;
            while (isResuming)
            {
                Debug.Log("[RTE] state = " + this.CurrentState);
                Debug.Log("[RTE] start rte .. ");
                RTE.Connect();
                // Polls every 5 seconds and calls Connect again while IsConnected is false. It
                // exits once connected or once an event moves CurrentState off Disconnected.
                while (this.CurrentState == RTEClient.ConnectionEventEnum.Disconnected)
                {
                    yield return new WaitForSeconds(5f);
                    if (!IsConnected())
                    {
                        Debug.Log("[RTE] requesting rte connection .. ");
                        RTE.Connect();
                    }
                    else
                    {
                        Debug.Log("[RTE] requesting rte connection .. OK!");
                        break;
                    }
                }

                if (this.CurrentState != RTEClient.ConnectionEventEnum.Authenticated)
                {
                    Debug.Log("[RTE] rte login ... ");
                    Login();
                    var startTime = DateTime.UtcNow;

                    // Waits at most 3 seconds: the predicate returns false, ending the wait, as
                    // soon as Authenticated arrives or the time runs out.
                    yield return new WaitWhile(() =>
                    {
                        if (this.CurrentState == RTEClient.ConnectionEventEnum.Authenticated)
                        {
                            return false;
                        }

                        return DateTime.UtcNow - startTime < TimeSpan.FromSeconds(3);
                    });

                    if (this.CurrentState != RTEClient.ConnectionEventEnum.Authenticated)
                    {
                        Debug.Log("[RTE] rte login ... FAIL! Retry ...");
                        // Only the channel is closed, so the loop connects and signs in again.
                        RTE.Close();
                        CurrentState = RTEClient.ConnectionEventEnum.Disconnected;
                    }
                    else
                    {
                        Debug.Log("[RTE] rte login ... OK! ");
                        break; // Login OK
                    }
                }
                else
                {
                    break;
                }
            }
        }
        finally
        {
            isResuming = false;
            Debug.Log("[RTE] done!");
        }
    }

    public async Task<bool> SendCommand(string command, Dictionary<string, string> parameters)
    {
        // Requires Reconnect to have created the client first; the result is whatever the client's
        // send reports.
        return await RTE.SendCommand(command, parameters);
    }
}
