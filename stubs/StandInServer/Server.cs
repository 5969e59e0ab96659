// STAND-IN, not part of the product: one small server for the servers the suite talks to, which
// are not on these machines: the document server (.doc, .php placeholder answers, .xml,
// upload.php), the dictation server, the booking server, and the user's HTTP proxy.
// It serves the files of a folder, keeps what is posted to it in that folder's "posted"
// subfolder, answers the booking posts with a page address made from them, and, given a user name
// and password, acts as the proxy: it refuses a proxied request without those credentials and
// answers the others itself, as the servers behind it would.
//   StandInServer.exe <folder> <port> [<proxy user> <proxy password>]
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace StandInServer
{
    public static class Server
    {
        static int posts;

        static void Main(string[] args)
        {
            Start(args[0], int.Parse(args[1]), args.Length > 3 ? args[2] : null, args.Length > 3 ? args[3] : null);
            Console.WriteLine("Serving " + Path.GetFullPath(args[0]) + " on port " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(string folder, int port, string proxyUser = null, string proxyPassword = null)
        {
            var listener = new HttpListener();
            // Any host name: a proxied request names the host it is meant for.
            listener.Prefixes.Add("http://*:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        HttpListenerContext context = listener.GetContext();
                        ThreadPool.QueueUserWorkItem(_ => Answer(context, folder, proxyUser, proxyPassword));
                    }
                    catch (HttpListenerException) { }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        static void Answer(HttpListenerContext context, string folder, string proxyUser, string proxyPassword)
        {
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            byte[] answer = new byte[0];
            bool proxied = request.RawUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase);
            string credentials = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(proxyUser + ":" + proxyPassword));
            string file = Path.Combine(folder, Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/'));
            if (proxied && proxyUser != null && request.Headers["Proxy-Authorization"] != credentials)
            {
                response.StatusCode = 407;
                response.AddHeader("Proxy-Authenticate", "Basic realm=\"stand-in proxy\"");
            }
            else if (request.HttpMethod == "POST")
            {
                answer = Encoding.UTF8.GetBytes(Keep(request, folder));
            }
            else if (File.Exists(file))
            {
                answer = File.ReadAllBytes(file);
            }
            else
            {
                response.StatusCode = 404;
            }
            Console.WriteLine(request.HttpMethod + " " + request.RawUrl + " -> " + response.StatusCode + " " + (request.HttpMethod == "POST" ? Encoding.UTF8.GetString(answer) : answer.Length + " bytes"));
            response.OutputStream.Write(answer, 0, answer.Length);
            response.Close();
        }

        // One file a post: its query and form fields as name=value lines, and any other body
        // (an uploaded file) beside it. Booking posts are answered with their page address.
        static string Keep(HttpListenerRequest request, string folder)
        {
            string name = Path.Combine(folder, "posted", DateTime.Now.ToString("yyyyMMddHHmmssfff") + "-" + Interlocked.Increment(ref posts));
            Directory.CreateDirectory(Path.GetDirectoryName(name));
            byte[] body;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }
            NameValueCollection fields = new NameValueCollection(request.QueryString);
            if ((request.ContentType ?? "").StartsWith("application/x-www-form-urlencoded"))
                foreach (string field in Encoding.UTF8.GetString(body).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] nameValue = field.Replace('+', ' ').Split(new[] { '=' }, 2);
                    fields.Add(Uri.UnescapeDataString(nameValue[0]), nameValue.Length > 1 ? Uri.UnescapeDataString(nameValue[1]) : "");
                }
            else if (body.Length > 0)
                File.WriteAllBytes(name + ".body", body);
            var lines = new StringBuilder();
            foreach (string key in fields)
                lines.AppendLine(key + "=" + fields[key]);
            File.WriteAllText(name + ".txt", lines.ToString());
            if (request.Url.AbsolutePath.EndsWith("/SDKManager/CreateBookingPrepopulate"))
                return "Booking/" + Path.GetFileName(name);
            if (request.Url.AbsolutePath.EndsWith("/SDKManager/ViewPatientBookings"))
                return fields["PatientExternalId"] + "/Bookings";
            return "OK";
        }
    }
}
