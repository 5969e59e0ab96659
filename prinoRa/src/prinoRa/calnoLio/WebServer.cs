using System;
using System.Configuration;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace prinoRa.calnoLio
{
    /// <summary>
    /// The service's local web server: listens on the address in appSettings (WebServerUrl) and
    /// answers on a background thread, so the caller's message loop keeps running.
    /// </summary>
    class WebServer
    {
        private static HttpListener listener;
        private static string rootPath;

        public static void startServer()
        {
            string url = ConfigurationManager.AppSettings["WebServerUrl"];
            rootPath = new Uri(url).AbsolutePath;
            listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Logging.Log("Web server listening on " + url, Logging.LogLevel.Info);
            Thread listenerThread = new Thread(Listen);
            listenerThread.IsBackground = true;
            listenerThread.Start();
        }

        /// <summary>
        /// The service root answers with the service's status; any other path with an HttpError
        /// (404), and a request that fails with an HttpError (500).
        /// </summary>
        private static void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context = null;
                try
                {
                    context = listener.GetContext();
                    Logging.Log("Request: " + context.Request.HttpMethod + " " + context.Request.Url, Logging.LogLevel.Info);
                    string path = context.Request.Url.AbsolutePath;
                    if (path == rootPath)
                        Answer(context, HttpStatusCode.OK, new { Status = "Running" });
                    else
                        Answer(context, HttpStatusCode.NotFound, new HttpError("Error", (int)HttpStatusCode.NotFound, "Not found: " + path));
                }
                catch (Exception e)
                {
                    Logging.LogException(e, "Web server request failed.");
                    if (context != null)
                    {
                        try { Answer(context, HttpStatusCode.InternalServerError, new HttpError("Error", (int)HttpStatusCode.InternalServerError, e.Message)); }
                        catch (Exception) { }
                    }
                }
            }
        }

        private static void Answer(HttpListenerContext context, HttpStatusCode status, object body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            context.Response.StatusCode = (int)status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
