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

        private static void Listen()
        {
            while (listener.IsListening)
            {
                try
                {
                    Respond(listener.GetContext());
                }
                catch (Exception e)
                {
                    Logging.LogException(e, "Web server request failed.");
                }
            }
        }

        /// <summary>
        /// The service root answers with the service's status; any other path, and a failure, with
        /// an HttpError carrying its status code.
        /// </summary>
        private static void Respond(HttpListenerContext context)
        {
            Logging.Log("Request: " + context.Request.HttpMethod + " " + context.Request.Url, Logging.LogLevel.Info);
            object body;
            try
            {
                if (context.Request.Url.AbsolutePath == rootPath)
                {
                    body = new { Status = "Running" };
                }
                else
                {
                    body = new HttpError("Error", (int)HttpStatusCode.NotFound, "Not found: " + context.Request.Url.AbsolutePath);
                }
            }
            catch (Exception e)
            {
                Logging.LogException(e, "Request could not be answered.");
                body = new HttpError("Error", (int)HttpStatusCode.InternalServerError, e.Message);
            }
            HttpError error = body as HttpError;
            context.Response.StatusCode = error == null ? (int)HttpStatusCode.OK : error.Status;
            context.Response.ContentType = "application/json";
            byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
