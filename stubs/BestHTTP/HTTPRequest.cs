// Stand-in for BestHTTP: HTTPRequest handed on to HttpClient; the callback runs on the main thread.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public enum HTTPMethods
    {
        Get,
        Post
    }

    public enum HTTPRequestStates
    {
        Initial,
        Queued,
        Processing,
        Finished,
        Error,
        TimedOut
    }

    // A failed request (no answer) calls back with a null response; State and Exception tell why.
    public sealed class HTTPRequest : IDisposable
    {
        private readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();
        private readonly Dictionary<string, string> m_headers = new Dictionary<string, string>();

        public Uri Uri { get; private set; }
        public HTTPMethods MethodType { get; set; }
        public byte[] RawData { get; set; }
        public TimeSpan Timeout { get; set; }
        public TimeSpan ConnectTimeout { get; set; }
        public OnRequestFinishedDelegate Callback { get; set; }
        public HTTPRequestStates State { get; private set; }
        public HTTPResponse Response { get; private set; }
        public Exception Exception { get; private set; }

        public event Func<HTTPRequest, X509Certificate, X509Chain, bool> CustomCertificationValidator;

        public HTTPRequest(Uri uri) : this(uri, HTTPMethods.Get, null)
        {
        }

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback)
        {
        }

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            Callback = callback;
            Timeout = TimeSpan.FromSeconds(60);
            ConnectTimeout = TimeSpan.FromSeconds(20);
            State = HTTPRequestStates.Initial;
        }

        public bool HasCustomCertificationValidator
        {
            get { return CustomCertificationValidator != null; }
        }

        internal bool ValidateCertificate(X509Certificate cert, X509Chain chain)
        {
            return CustomCertificationValidator == null || CustomCertificationValidator(this, cert, chain);
        }

        public void AddField(string fieldName, string value)
        {
            m_fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }

        public void AddHeader(string name, string value)
        {
            m_headers[name] = value;
        }

        public HTTPRequest Send()
        {
            HTTPManager.Setup();
            State = HTTPRequestStates.Queued;
            Task.Run(Process);
            return this;
        }

        // Disposing does not cancel a request already sent (callers dispose right after Send).
        public void Dispose()
        {
        }

        private HttpRequestMessage BuildMessage()
        {
            var method = new HttpMethod(MethodType.ToString().ToUpperInvariant());
            var message = new HttpRequestMessage(method, Uri);
            if (RawData != null)
                message.Content = new ByteArrayContent(RawData);
            else if (m_fields.Count > 0)
                message.Content = new FormUrlEncodedContent(m_fields);
            foreach (var h in m_headers)
            {
                if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value) && message.Content != null)
                    message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            return message;
        }

        private async Task Process()
        {
            State = HTTPRequestStates.Processing;
            var handler = new SocketsHttpHandler { ConnectTimeout = ConnectTimeout };
            if (CustomCertificationValidator != null)
                handler.SslOptions.RemoteCertificateValidationCallback = (sender, cert, chain, errors) => ValidateCertificate(cert, chain);
            try
            {
                using (var client = new HttpClient(handler) { Timeout = System.Threading.Timeout.InfiniteTimeSpan })
                using (var timeout = new CancellationTokenSource(Timeout))
                using (HttpResponseMessage answer = await client.SendAsync(BuildMessage(), timeout.Token))
                {
                    byte[] data = await answer.Content.ReadAsByteArrayAsync();
                    Response = new HTTPResponse((int)answer.StatusCode, data);
                    State = HTTPRequestStates.Finished;
                }
            }
            catch (OperationCanceledException e)
            {
                Exception = e;
                State = HTTPRequestStates.TimedOut;
            }
            catch (Exception e)
            {
                Exception = e;
                State = HTTPRequestStates.Error;
            }
            HTTPResponse response = Response;
            HTTPManager.Enqueue(() =>
            {
                if (Callback != null)
                    Callback(this, response);
            });
        }
    }
}
