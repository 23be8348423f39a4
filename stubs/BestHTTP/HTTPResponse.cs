// Stands in for BestHTTP's HTTPResponse: the status and body of an answer.
using System.Text;

namespace BestHTTP
{
    public class HTTPResponse
    {
        internal HTTPResponse(int statusCode, byte[] data)
        {
            StatusCode = statusCode;
            DataAsText = Encoding.UTF8.GetString(data);
        }

        public int StatusCode { get; private set; }

        public string DataAsText { get; private set; }
    }
}
