// Stand-in for BestHTTP: WebSocket handed on to System.Net.WebSockets.ClientWebSocket; events run on the main thread.
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP.WebSocket
{
    public delegate void OnWebSocketOpenDelegate(WebSocket webSocket);
    public delegate void OnWebSocketBinaryDelegate(WebSocket webSocket, byte[] data);
    public delegate void OnWebSocketClosedDelegate(WebSocket webSocket, ushort code, string message);
    public delegate void OnWebSocketErrorDescriptionDelegate(WebSocket webSocket, string reason);

    public enum WebSocketStates : byte
    {
        Connecting = 0,
        Open = 1,
        Closing = 2,
        Closed = 3,
        Unknown
    }

    // State follows the socket; the events are queued to HTTPManager and delivered on the main thread.
    public sealed class WebSocket
    {
        private const int PING_FREQUENCY_MS = 1000;

        private ClientWebSocket m_socket;
        private CancellationTokenSource m_cancel;
        private Task m_sendChain = Task.CompletedTask;
        private readonly object m_sendLock = new object();
        private volatile WebSocketStates m_state = WebSocketStates.Unknown;

        public Uri Uri { get; private set; }
        public HTTPRequest InternalRequest { get; private set; }
        public bool StartPingThread { get; set; }

        public OnWebSocketOpenDelegate OnOpen;
        public OnWebSocketBinaryDelegate OnBinary;
        public OnWebSocketClosedDelegate OnClosed;
        public OnWebSocketErrorDescriptionDelegate OnErrorDesc;

        public WebSocket(Uri uri)
        {
            Uri = uri;
            InternalRequest = new HTTPRequest(uri);
        }

        public WebSocketStates State
        {
            get { return m_state; }
        }

        public bool IsOpen
        {
            get { return m_state == WebSocketStates.Open; }
        }

        public void Open()
        {
            if (m_state == WebSocketStates.Connecting || m_state == WebSocketStates.Open)
                return;
            HTTPManager.Setup();
            m_state = WebSocketStates.Connecting;
            m_socket = new ClientWebSocket();
            if (StartPingThread)
                m_socket.Options.KeepAliveInterval = TimeSpan.FromMilliseconds(PING_FREQUENCY_MS);
            if (InternalRequest.HasCustomCertificationValidator)
                m_socket.Options.RemoteCertificateValidationCallback = (sender, cert, chain, errors) => InternalRequest.ValidateCertificate(cert, chain);
            m_cancel = new CancellationTokenSource();
            ClientWebSocket socket = m_socket;
            Task.Run(() => Run(socket, m_cancel.Token));
        }

        private async Task Run(ClientWebSocket socket, CancellationToken cancel)
        {
            try
            {
                using (var connectTimeout = CancellationTokenSource.CreateLinkedTokenSource(cancel))
                {
                    connectTimeout.CancelAfter(InternalRequest.ConnectTimeout);
                    await socket.ConnectAsync(Uri, connectTimeout.Token);
                }
            }
            catch (Exception e)
            {
                Fail(e);
                return;
            }
            // As in BestHTTP the socket turns Open on the main thread, with OnOpen (unless closed meanwhile).
            HTTPManager.Enqueue(() =>
            {
                if (m_state != WebSocketStates.Connecting)
                    return;
                m_state = WebSocketStates.Open;
                if (OnOpen != null)
                    OnOpen(this);
            });

            var buffer = new byte[64 * 1024];
            try
            {
                while (true)
                {
                    var frame = new List<byte>();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), cancel);
                        frame.AddRange(new ArraySegment<byte>(buffer, 0, result.Count));
                    }
                    while (!result.EndOfMessage && result.MessageType != WebSocketMessageType.Close);

                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        if (socket.State == WebSocketState.CloseReceived)
                            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                        Closed((ushort)(result.CloseStatus ?? WebSocketCloseStatus.NormalClosure), result.CloseStatusDescription ?? "");
                        return;
                    }
                    if (result.MessageType == WebSocketMessageType.Binary)
                    {
                        byte[] data = frame.ToArray();
                        HTTPManager.Enqueue(() =>
                        {
                            if (OnBinary != null)
                                OnBinary(this, data);
                        });
                    }
                }
            }
            catch (Exception e)
            {
                Fail(e);
            }
        }

        private void Closed(ushort code, string message)
        {
            if (m_state == WebSocketStates.Closed)
                return;
            m_state = WebSocketStates.Closed;
            HTTPManager.Enqueue(() =>
            {
                if (OnClosed != null)
                    OnClosed(this, code, message);
            });
        }

        private void Fail(Exception e)
        {
            if (m_state == WebSocketStates.Closed)
                return;
            if (m_state == WebSocketStates.Closing)
            {
                Closed((ushort)WebSocketCloseStatus.NormalClosure, "");
                return;
            }
            m_state = WebSocketStates.Closed;
            Exception cause = e.InnerException ?? e;
            HTTPManager.Enqueue(() =>
            {
                if (OnErrorDesc != null)
                    OnErrorDesc(this, cause.Message);
            });
        }

        public void Send(byte[] data)
        {
            if (!IsOpen || data == null)
                return;
            ClientWebSocket socket = m_socket;
            lock (m_sendLock)
            {
                m_sendChain = m_sendChain.ContinueWith(async _ =>
                {
                    try
                    {
                        await socket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Binary, true, CancellationToken.None);
                    }
                    catch (Exception)
                    {
                        // a broken socket is reported by the receive loop
                    }
                }).Unwrap();
            }
        }

        public void Close()
        {
            Close(1000, "Bye!");
        }

        public void Close(ushort code, string message)
        {
            if (m_state == WebSocketStates.Connecting)
            {
                m_state = WebSocketStates.Closing;
                m_cancel.Cancel();
                Closed(code, message);
                return;
            }
            if (m_state != WebSocketStates.Open)
                return;
            m_state = WebSocketStates.Closing;
            ClientWebSocket socket = m_socket;
            lock (m_sendLock)
            {
                m_sendChain = m_sendChain.ContinueWith(async _ =>
                {
                    try
                    {
                        await socket.CloseOutputAsync((WebSocketCloseStatus)code, message, CancellationToken.None);
                    }
                    catch (Exception)
                    {
                        Closed(code, message);
                    }
                }).Unwrap();
            }
        }
    }
}
