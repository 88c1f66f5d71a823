using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using LormeDor.Front.Plugins.Calteza.Properties;

namespace LormeDor.Front.Plugins.Calteza.Tests
{
    /// <summary>
    /// Answers the plug-in's loyalty calls on the Settings address: records each request and
    /// replies to all of them with the status and body the test gives.
    /// </summary>
    internal sealed class LoyaltyServerListener : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public LoyaltyServerListener(HttpStatusCode status, string body = "")
        {
            _listener.Prefixes.Add(Settings.Default.PosServerAdress.TrimEnd('/') + "/");
            _listener.Start();
            Task.Run(() => Answer(status, body));
        }

        /// <summary>
        /// Each request as its method and path, such as «GET /cards/1».
        /// </summary>
        public List<string> Requests { get; } = new List<string>();

        public string LastBody { get; private set; }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task Answer(HttpStatusCode status, string body)
        {
            var reply = Encoding.UTF8.GetBytes(body);
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    LastBody = reader.ReadToEnd();
                }
                Requests.Add(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath);
                context.Response.StatusCode = (int)status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }
    }
}
