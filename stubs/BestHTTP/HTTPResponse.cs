// Stand-in for BestHTTP: HTTPResponse (status, body).
using System.Collections.Generic;
using System.Text;

namespace BestHTTP
{
    public class HTTPResponse
    {
        private string m_text;

        public int StatusCode { get; private set; }
        public string Message { get; private set; }
        public byte[] Data { get; private set; }
        public Dictionary<string, List<string>> Headers { get; private set; }

        public HTTPResponse(int statusCode, string message, byte[] data, Dictionary<string, List<string>> headers)
        {
            StatusCode = statusCode;
            Message = message;
            Data = data ?? new byte[0];
            Headers = headers ?? new Dictionary<string, List<string>>();
        }

        public bool IsSuccess
        {
            get { return StatusCode >= 200 && StatusCode < 300; }
        }

        public string DataAsText
        {
            get { return m_text ?? (m_text = Encoding.UTF8.GetString(Data)); }
        }
    }
}
