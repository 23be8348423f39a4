// Stands in for BestHTTP's HTTPRequest, handing on to System.Net.Http.HttpClient. The request is an
// IEnumerator a coroutine can wait on: it keeps going until the answer is in or Timeout has passed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
    public enum HTTPMethods
    {
        Get,
        Post,
    }

    public class HTTPRequest : IEnumerator
    {
        readonly Dictionary<string, List<string>> headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        Task sending;

        public HTTPRequest(Uri uri, HTTPMethods methodType)
        {
            Uri = uri;
            MethodType = methodType;
        }

        public Uri Uri { get; private set; }
        public HTTPMethods MethodType { get; private set; }

        /// <summary>Picks BestHTTP's own TLS code; here .NET's TLS is used either way.</summary>
        public bool UseAlternateSSL { get; set; }

        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);

        /// <summary>The stand-in never retries, so this changes nothing.</summary>
        public bool DisableRetry { get; set; }

        /// <summary>The body as given; when set, fields are not sent.</summary>
        public byte[] RawData { get; set; }

        /// <summary>Set when the request failed (e.g. no connection); null on a timeout.</summary>
        public Exception Exception { get; private set; }

        /// <summary>Null until an answer arrived, and after a timeout or failure.</summary>
        public HTTPResponse Response { get; private set; }

        public void AddHeader(string name, string value)
        {
            List<string> values;
            if (!headers.TryGetValue(name, out values))
                headers[name] = values = new List<string>();
            values.Add(value);
        }

        public void SetHeader(string name, string value)
        {
            headers[name] = new List<string> { value };
        }

        /// <summary>Fields go as an application/x-www-form-urlencoded body.</summary>
        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public HTTPRequest Send()
        {
            sending = SendAsync();
            return this;
        }

        async Task SendAsync()
        {
            using (var timeout = new CancellationTokenSource(Timeout))
            using (var message = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), Uri))
            {
                if (RawData != null)
                    message.Content = new ByteArrayContent(RawData);
                else if (fields.Count > 0)
                    message.Content = new FormUrlEncodedContent(fields);
                foreach (var header in headers)
                {
                    if (message.Headers.TryAddWithoutValidation(header.Key, header.Value) || message.Content == null)
                        continue;
                    message.Content.Headers.Remove(header.Key);
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                try
                {
                    using (HttpResponseMessage answer = await HTTPManager.Client.SendAsync(message, timeout.Token))
                    {
                        byte[] data = await answer.Content.ReadAsByteArrayAsync(timeout.Token);
                        Response = new HTTPResponse((int)answer.StatusCode, data);
                    }
                }
                catch (OperationCanceledException) when (timeout.IsCancellationRequested)
                {
                    // timed out: neither response nor exception, as in BestHTTP
                }
                catch (Exception e)
                {
                    // only the message, as the library's own connection errors carry
                    Exception = new Exception(e.Message);
                }
            }
        }

        public object Current { get { return null; } }

        /// <summary>True while the request is not sent or not finished.</summary>
        public bool MoveNext()
        {
            return sending == null || !sending.IsCompleted;
        }

        public void Reset()
        {
            throw new NotSupportedException();
        }
    }
}
