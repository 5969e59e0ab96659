using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;

namespace evdaVex
{
internal static class API
{
public static void DownloadFile(string url, string dest, string ProxyPath = "")


{
    ServicePointManager.DefaultConnectionLimit = 1600;
    ServicePointManager.Expect100Continue = true;
    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
    using (WebClient webClient = new WebClient())
    {
        string proxyServer = "";
        string username = "";
        string password = "";
        if (ProxyPath != "") // Use special user proxy settings
        {
            if (File.Exists(ProxyPath)) // Special user proxy settings exist
            {
                WebProxy proxy = new WebProxy();
                XmlDocument docProxy = new XmlDocument();
                docProxy.Load(ProxyPath);
                XmlNode node;
                node = docProxy.DocumentElement.SelectSingleNode("/ProxyDetails/ProxyServer");
                if (node != null)
                {
                    proxyServer = node.InnerText;
                }
                node = docProxy.DocumentElement.SelectSingleNode("/ProxyDetails/UserName");
                if (node != null)
                {
                    username = node.InnerText;
                }
                node = docProxy.DocumentElement.SelectSingleNode("/ProxyDetails/Password");
                XmlNode node2;
                node2 = docProxy.DocumentElement.SelectSingleNode("/ProxyDetails/VerifyPassword");
                if ((node != null) && (node2 != null))
                {
                    password = Program.Decrypt(node.InnerText, Convert.FromBase64String(node2.InnerText)); // Decrypt password
                }
                if (proxyServer != "")
                    proxy.Address = new Uri(proxyServer);
                proxy.Credentials = new NetworkCredential(username, password);
                webClient.Proxy = proxy;
            }
            else // Special user proxy settings don't exist, use default proxy settings
            {
                IWebProxy defaultProxy = WebRequest.DefaultWebProxy;
                defaultProxy.Credentials = CredentialCache.DefaultCredentials;
                Logger.Log($"Proxy URI : {defaultProxy.GetProxy(new Uri("https://m3.plugin-host.example"))}");
                webClient.Proxy = defaultProxy;
            }
        }
        else // Use default proxy settings
        {
            IWebProxy defaultProxy = WebRequest.DefaultWebProxy;
            defaultProxy.Credentials = CredentialCache.DefaultCredentials;
            Logger.Log($"Proxy URI : {defaultProxy.GetProxy(new Uri("https://m3.plugin-host.example"))}");
            webClient.Proxy = defaultProxy;
        }
        webClient.DownloadFile(url, dest);
    }
}
public static string GetXMLPlaceholders(string url, string ProxyPath = "")
{
    ServicePointManager.DefaultConnectionLimit = 1600;
    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
    using (WebClient webClient = new WebClient())
    {
        string proxyServer = "";
        string username = "";
        string password = "";
        if (ProxyPath != "") // Use special user proxy settings
        {
            if (File.Exists(ProxyPath)) // Special user proxy settings exist
            {
                WebProxy proxy = new WebProxy();
                XmlDocument docProxy = new XmlDocument();
                docProxy.Load(ProxyPath);
                XmlNode node;
                node = docProxy.DocumentElement.SelectSingleNode("/ProxyDetails/ProxyServer");
                if (node != null)
                {
                    proxyServer = node.InnerText;
                }
                node = docProxy.DocumentElement.SelectSingleNode("/ProxyDetails/UserName");
                if (node != null)
                {
                    username = node.InnerText;
                }
                node = docProxy.DocumentElement.SelectSingleNode("/ProxyDetails/Password");
                XmlNode node2;
                node2 = docProxy.DocumentElement.SelectSingleNode("/ProxyDetails/VerifyPassword");
                if ((node != null) && (node2 != null))
                {
                    password = Program.Decrypt(node.InnerText, Convert.FromBase64String(node2.InnerText)); // Decrypt password
                }
                if (proxyServer != "")
                    proxy.Address = new Uri(proxyServer);
                proxy.Credentials = new NetworkCredential(username, password);
                webClient.Proxy = proxy;
            }
            else // Special user proxy settings don't exist, use default proxy settings
            {
                IWebProxy defaultProxy = WebRequest.DefaultWebProxy;
                defaultProxy.Credentials = CredentialCache.DefaultCredentials;
                webClient.Proxy = defaultProxy;
            }
        }
        else // Use default proxy settings
        {
            IWebProxy defaultProxy = WebRequest.DefaultWebProxy;
            defaultProxy.Credentials = CredentialCache.DefaultCredentials;
            webClient.Proxy = defaultProxy;
        }
        return webClient.DownloadString(url);
    }
}
public static string GetAppcastXML(string url, string ProxyPath = "") // Only use default proxy settings to get appcast xml due to: Configuring special user proxy settings (Username/Password) cause error (don't configure username/password when creating WebProxy) and user will see the error message box if they configure their username/password in Citrix.
{
    ServicePointManager.DefaultConnectionLimit = 1600;
    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
    using (WebClient webClient = new WebClient())
    {
        return webClient.DownloadString(url);
    }
}
public static void updateSystemInfo()
{
    using (WebClient webClient = new WebClient())
    {
        string my_url = Program.getFileURlWithToken();
        System.Collections.Specialized.NameValueCollection data = new System.Collections.Specialized.NameValueCollection();
        string strtoken = Path.GetFileNameWithoutExtension(my_url.Split("_".ToCharArray()).Last());
        data.Add("token", strtoken);
        data.Add("UserDomainName", Environment.UserDomainName);
        data.Add("UserName", Environment.UserName);
        data.Add("MachineName", Environment.MachineName);
        data.Add("Status", "open");
        data.Add("IP", Program.LocalIPAddress());
        string uploadurl = string.Format(Program.UPLOAD_URL, Program.baseURL);
        webClient.UploadValues(uploadurl, "POST", data);
    }
}
}
}
