/*
 * Wraps one WebSocket connection to a fixed URI. Binary frames go to MessageHandler; a close or an
 * error stops the ping thread, logs a warning and raises OnLostConnection. isConnected is set only
 * by the socket's event handlers, so it turns true after the open event rather than when Connect
 * returns.
 */
using UnityEngine;
using System;
using System.Security.Cryptography.X509Certificates;

using BestHTTP.WebSocket;

namespace chats
{
public class ChatClientEndpoint
{
    public string uri { get; private set; }
    public WebSocket websocket { get; private set; }
    public bool isConnected { get; private set; }

    public Action<byte[]> MessageHandler { get; set; }
    public Action OnLostConnection { get; set; }

    public ChatClientEndpoint(string uri)
    {
        this.uri = uri;
        Reset();
    }
    
    private void Reset()
    {
        isConnected = false;
        // Builds a fresh socket with all four handlers and the certificate check; Connect uses it
        // to replace a socket that is already open.
        websocket = new WebSocket(new Uri(uri));
        websocket.OnOpen += OnOpen;
        websocket.OnErrorDesc += OnError;
        websocket.OnClosed += OnClose;
        websocket.OnBinary += OnMessage;
        // Accepts the server certificate only if one is present and a chain can be built for it.
        websocket.InternalRequest.CustomCertificationValidator += (sender, cert, chain) =>
            cert != null && chain != null && chain.Build(new X509Certificate2(cert));
    }

    public void Connect()
    {
        // A connect already in progress is left alone; an open socket is closed and swapped for a
        // new one before opening again.
        switch (websocket.State)
        {
            case WebSocketStates.Connecting:
                return;
            
            case WebSocketStates.Open:
                websocket.Close();
                Reset();
                break;
        }

        websocket.Open();
    }

    public void Disconnect()
    {
        if (websocket.IsOpen)
            websocket.Close();
    }

    public void Send(byte[] data)
    {
        // Data sent before the open event or after a drop is discarded.
        if (isConnected)
            websocket.Send(data);
    }

    private void OnOpen(WebSocket sender)
    {
        isConnected = true;
        sender.StartPingThread = true;
    }

    private void OnMessage(WebSocket sender, byte[] data)
    {
        MessageHandler.Call(data);
    }

    private void OnClose(WebSocket sender, ushort code, string message)
    {
        sender.StartPingThread = false;
        GameLog.Print(AlertLevel.Warning, "System", "Chat lost connection: " + message, null);
        isConnected = false;
        OnLostConnection.Call();
    }

    private void OnError(WebSocket sender, string reason)
    {
        sender.StartPingThread = false;
        GameLog.Print(AlertLevel.Warning, "System", "Chat error: " + reason, null);
        isConnected = sender.IsOpen;
        OnLostConnection.Call();
    }
}
}
