// A web server for the tests, on 127.0.0.1 only: it answers every request with one text and
// records the last request. It stops when disposed.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Map.AddIn.WFS.Tests
{
    internal sealed class LocalServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly byte[] answer;

        public LocalServer(string answer)
        {
            this.answer = Encoding.UTF8.GetBytes(answer);
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Address = "http://127.0.0.1:" + port + "/wfs";
            listener.BeginGetContext(Answer, null);
        }

        /// <summary>The address to send requests to.</summary>
        public string Address { get; }

        public string RequestMethod { get; private set; }
        public string RequestUrl { get; private set; }
        public string RequestBody { get; private set; }

        private void Answer(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(Answer, null);
            }
            catch (Exception)
            {
                // The server was stopped.
                return;
            }
            try
            {
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    RequestBody = reader.ReadToEnd();
                }
                RequestMethod = context.Request.HttpMethod;
                RequestUrl = context.Request.Url.ToString();
                context.Response.ContentType = "text/xml";
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The client left; the test's own checks report it.
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
