/*
 * Fetches remote content over HTTP with WebClient: one method saves a URL to a file, and two
 * return a URL's body as a string. DownloadFile and GetXMLPlaceholders choose a proxy the same
 * way. With no proxy file path, or a path that doesn't exist, they use the system default proxy
 * with the current user's credentials. Otherwise they read the server, user name and encrypted
 * password from a ProxyDetails XML file, with the password decrypted through Program.Decrypt. Each
 * download method first sets process-wide ServicePointManager values, which also govern every
 * later request in the process.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using evdaVex;

namespace dalnoNex
{
    static class API
    {
        /// <summary>
        /// Writes the response body to dest. Nothing here catches errors, so failures in reading
        /// the proxy file, decrypting or downloading reach the caller.
        /// </summary>
        public static void DownloadFile(string url,string dest,string ProxyPath="")
        {


            // The connection limit is static and shared by the whole process, so it stays in force
            // after this method returns.
            ServicePointManager.DefaultConnectionLimit = 1600;

            // Combining the flags allows TLS 1.0, 1.1 and 1.2 for all later connections in the
            // process, not just this client.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
          
            using (WebClient client = new WebClient())
            {
                
                string PrxyServerName = "";
                string PrxyUserName = "";
                string PrxyPassword = "";

                // An empty path and a path to a missing file both take the default-proxy route.
                if(ProxyPath == "")
                {
                    IWebProxy proxy = System.Net.WebRequest.DefaultWebProxy;
                    // This sets credentials on the shared default proxy object, so other requests
                    // that use it also send the logged-on user's credentials.
                    proxy.Credentials = CredentialCache.DefaultCredentials;
                    // GetProxy returns the proxy address chosen for that host, or the host's own
                    // address when the proxy bypasses it, so the log shows which route is in
                    // effect.
                    Logger.Log("Proxy URI : "+  proxy.GetProxy(new System.Uri("https://m3.service.example")).ToString());
                    client.Proxy = proxy;
                }
                else if (!File.Exists(ProxyPath))
                {
                    IWebProxy proxy = System.Net.WebRequest.DefaultWebProxy;
                    proxy.Credentials = CredentialCache.DefaultCredentials;
                    Logger.Log("Proxy URI : " + proxy.GetProxy(new System.Uri("https://m3.service.example")).ToString());
                    client.Proxy = proxy;
                }
                else
                {
                    WebProxy PrxyCls = new WebProxy();
                    XmlDocument xDoc = new XmlDocument();
                    // With no resolver, loading the file fetches no external DTDs or entities that
                    // it references.
                    xDoc.XmlResolver = null;
                    xDoc.Load(ProxyPath);
                    // Absolute paths are matched from the document root, so the root element must
                    // be ProxyDetails. A missing element just leaves its value empty.
                    XmlNode myNode = xDoc.DocumentElement.SelectSingleNode("/ProxyDetails/ProxyServer");
                    if (myNode != null)
                    {
                        PrxyServerName = myNode.InnerText;
                    }
                    myNode = xDoc.DocumentElement.SelectSingleNode("/ProxyDetails/UserName");
                    if (myNode != null)
                    {
                        PrxyUserName = myNode.InnerText;
                    }
                    myNode = xDoc.DocumentElement.SelectSingleNode("/ProxyDetails/Password");
                    XmlNode myNode01 = xDoc.DocumentElement.SelectSingleNode("/ProxyDetails/VerifyPassword");
                    // The password is decrypted only when both Password and VerifyPassword exist.
                    // VerifyPassword is Base64 text decoded into the bytes Decrypt takes as its
                    // second argument, and invalid Base64 throws FormatException.
                    if ((myNode != null) && (myNode01 != null))
                    {
                        PrxyPassword = Program.Decrypt(myNode.InnerText, System.Convert.FromBase64String(myNode01.InnerText));
                    }
                    // An empty server name leaves the WebProxy without an address. A non-empty one
                    // must be an absolute URI, or the Uri constructor throws.
                    if (PrxyServerName != "")
                        PrxyCls.Address = new Uri(PrxyServerName);
                    // Credentials are set even when the user name and password are empty strings.
                    PrxyCls.Credentials = new NetworkCredential(PrxyUserName, PrxyPassword);
                    client.Proxy = PrxyCls;

                }
                Logger.Log("Final Destinations:" + url +" DDDDD :"+ dest);
                // An existing file at dest is overwritten.
                client.DownloadFile(url, dest);
            
            }
        }
        /// <summary>
        /// Unlike the other two methods, this never reads a proxy file and uses the client's
        /// default proxy and encoding.
        /// </summary>
        public static string GetAppcastXML(string url)
        {

            ServicePointManager.DefaultConnectionLimit = 1600;

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            return new WebClient().DownloadString(url);
        }
        /// <summary>
        /// Selects a proxy the same way as DownloadFile but logs nothing, and returns the response
        /// as text instead of saving it.
        /// </summary>
        public static string GetXMLPlaceholders(string url, string ProxyPath = "")
        {
            ServicePointManager.DefaultConnectionLimit = 1600;

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            string XmlData;
            using (WebClient client = new WebClient())
            {
                // Sets UTF-8 as the encoding the client uses to turn the response bytes into a
                // string.
                client.Encoding = System.Text.Encoding.UTF8;
                string PrxyServerName = "";
                string PrxyUserName = "";
                string decryptedText = "";
                if (ProxyPath == "")
                {
                    IWebProxy proxy = System.Net.WebRequest.DefaultWebProxy;
                    proxy.Credentials = CredentialCache.DefaultCredentials;
                    client.Proxy = proxy;
                }
                else if (!File.Exists(ProxyPath))
                {
                    IWebProxy proxy = System.Net.WebRequest.DefaultWebProxy;
                    proxy.Credentials = CredentialCache.DefaultCredentials;
                    client.Proxy = proxy;
                }
                else
                {
                    WebProxy PrxyCls = new WebProxy();
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.XmlResolver = null;
                    xDoc.Load(ProxyPath);
                    XmlNode myNode = xDoc.DocumentElement.SelectSingleNode("/ProxyDetails/ProxyServer");
                    if (myNode != null)
                    {
                        PrxyServerName = myNode.InnerText;
                    }
                    myNode = xDoc.DocumentElement.SelectSingleNode("/ProxyDetails/UserName");
                    if (myNode != null)
                    {
                        PrxyUserName = myNode.InnerText;
                    }
                    myNode = xDoc.DocumentElement.SelectSingleNode("/ProxyDetails/Password");
                    XmlNode myNode01 = xDoc.DocumentElement.SelectSingleNode("/ProxyDetails/VerifyPassword");
                    if ((myNode != null) && (myNode01 != null))
                    {
                        decryptedText = Program.Decrypt(myNode.InnerText, System.Convert.FromBase64String(myNode01.InnerText));
                    }
                    if (PrxyServerName != "")
                        PrxyCls.Address = new Uri(PrxyServerName);
                    PrxyCls.Credentials = new NetworkCredential(PrxyUserName, decryptedText);
                    client.Proxy = PrxyCls;

                }

                // The string is captured inside the using block, so the client is disposed before
                // the value is returned.
                XmlData = client.DownloadString(url);
            }
            return XmlData;
        }
        public static void PrintStatus(string Status,string token)
        {
        }
        public static void updateSystemInfo()
        {
        }
    }

}
