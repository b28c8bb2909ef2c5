// Stand-in for BestHTTP: HTTPResponse (status, body).
using System.Text;

namespace BestHTTP
{
    public class HTTPResponse
    {
        private string m_text;

        public int StatusCode { get; private set; }
        public byte[] Data { get; private set; }

        public HTTPResponse(int statusCode, byte[] data)
        {
            StatusCode = statusCode;
            Data = data ?? new byte[0];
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
