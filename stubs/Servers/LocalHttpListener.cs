// Stand-in plumbing shared by the master and chat server stand-ins: an HttpListener on 127.0.0.1 whose background thread hands each request on.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Servers
{
    internal sealed class LocalHttpListener
    {
        private HttpListener m_listener;

        // Listens on http://host:port/path with the port given (0: a free one), passes every request to accept on a
        // background thread named threadName, and returns the port.
        public int Start(string host, int port, string path, string threadName, Action<HttpListenerContext> accept)
        {
            int bound;
            for (int attempt = 0; ; attempt++)
            {
                int candidate = port != 0 ? port : FreePort();
                var listener = new HttpListener();
                listener.Prefixes.Add("http://" + host + ":" + candidate + path);
                try
                {
                    listener.Start();
                }
                catch (HttpListenerException)
                {
                    listener.Close();
                    if (attempt > 10 || port != 0)
                        throw;
                    continue;
                }
                m_listener = listener;
                bound = candidate;
                break;
            }
            HttpListener started = m_listener;
            var thread = new Thread(() => AcceptLoop(started, accept));
            thread.IsBackground = true;
            thread.Name = threadName;
            thread.Start();
            return bound;
        }

        public void Stop()
        {
            if (m_listener != null)
                m_listener.Close();
            m_listener = null;
        }

        private static void AcceptLoop(HttpListener listener, Action<HttpListenerContext> accept)
        {
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                accept(ctx);
            }
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int p = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return p;
        }
    }
}
