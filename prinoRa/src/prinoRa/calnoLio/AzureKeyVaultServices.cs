/*
 * Fetches a certificate or a secret from Azure Key Vault synchronously, signing in as an Azure AD
 * application. The first two public methods download a JSON file through FTPWebServerRequest to
 * get the client secret and store it in a static field. GetToken reads that field whenever
 * KeyVaultClient asks for a token. Each public method builds a fresh KeyVaultClient and blocks on
 * one async vault call. The vault URLs and client ID are read from app settings.
 */
using System;
using System.Configuration;
using System.Threading.Tasks;
using Microsoft.Azure.KeyVault;
using Microsoft.Azure.KeyVault.Models;
using Microsoft.IdentityModel.Clients.ActiveDirectory;

namespace prinoRa.calnoLio
{
    class AzureKeyVaultServices
    {
        /// <summary>
        /// Shared between calls: the first two public getters write it and GetToken reads it.
        /// GetCertificateFromAzureVault leaves it unchanged, so it depends on an earlier call to
        /// one of the other two.
        /// </summary>
        private static string CLIENTSECRET = "";
        private static string CLIENTID = ConfigurationManager.AppSettings["CLIENTID"];
        private static string Secreturl = ConfigurationManager.AppSettings["Secreturl"];
        private static string CertificateUrl = ConfigurationManager.AppSettings["CertificateUrl"];
        private static KeyVaultClient kvc = null;

        /// <summary>
        /// This method used to get client secret from downloaded json file
        /// </summary>
        static string getClientSecret()
        {
            Logging.Log("getClientSecret method - started.", Logging.LogLevel.Info);
            // Constructing the request empties and recreates the local download folder before the
            // file is fetched.
            FTPWebServerRequest fTPWebServerRequest = new FTPWebServerRequest();
            fTPWebServerRequest.DownloadJsonFile();
            // Reads the file just downloaded, so the download must come first because both use the
            // same path.
            var clientDetails = fTPWebServerRequest.GetClientDetails();
            Logging.Log("getClientSecret method - completed.", Logging.LogLevel.Info);
            return clientDetails.clientSecret;
        }

        /// <summary>
        /// This method used to get access token for azure key vault
        /// </summary>
        /// <param name="authority"></param>
        /// <param name="resource"></param>
        /// <param name="scope"></param>
        private static async Task<string> GetToken(string authority, string resource, string scope)
        {
            Logging.Log("Get Token from azure key vault - started.", Logging.LogLevel.Info);
            // KeyVaultClient calls this method with the authority and resource it takes from the
            // vault's authentication challenge.
            var authContext = new AuthenticationContext(authority);
            ClientCredential clientCred = new ClientCredential(CLIENTID,
                    CLIENTSECRET);
            // Client-credentials flow: the token is acquired for the application identity
            // (CLIENTID plus CLIENTSECRET), not for a user.
            AuthenticationResult result = await authContext.AcquireTokenAsync(resource, clientCred);

            if (result == null)
            {
                Logging.Log("Error, Token from azure key vault is null.", Logging.LogLevel.Err);
                throw new InvalidOperationException("Failed to obtain the JWT token");
            }
            Logging.Log("Token has taken successfully from azure key vault - completed.", Logging.LogLevel.Info);
            return result.AccessToken;

        }

        public static byte[] GetCertificateBytesFromAzureVault()
        {
            CLIENTSECRET = getClientSecret();
            Logging.Log("GetCetificateFromAzureVault method - started.", Logging.LogLevel.Info);
            // The constructor takes GetToken as its authentication callback, so no token is
            // requested until the first vault call.
            kvc = new KeyVaultClient(GetToken);

            // Task.Run moves the async call onto a thread-pool thread and GetResult blocks until
            // it finishes, so the wait does not rely on the caller's synchronization context. A
            // failure surfaces as the original exception rather than an AggregateException.
            CertificateBundle certificateBundle = Task.Run(() =>
            {
                return kvc.GetCertificateAsync(CertificateUrl);
            }).ConfigureAwait(false)
            .GetAwaiter()
            .GetResult();
            Logging.Log("GetCetificateFromAzureVault method - completed.", Logging.LogLevel.Info);
            // Cer holds the certificate's public bytes, without the private key.
            return certificateBundle.Cer;

        }

        public static SecretBundle GetKeyFromAzureVault()
        {
            
            CLIENTSECRET = getClientSecret();
            Logging.Log("GetKeyFromAzureVault method - started.", Logging.LogLevel.Info);
            kvc = new KeyVaultClient(GetToken);

            SecretBundle secretBundle = Task.Run(() =>
            {
                return kvc.GetSecretAsync(Secreturl);
            }).ConfigureAwait(false)
            .GetAwaiter()
            .GetResult();
            Logging.Log("GetKeyFromAzureVault method - completed.", Logging.LogLevel.Info);
            // The whole bundle is returned, so callers read the secret's Value and its metadata
            // themselves.
            return secretBundle;

        }

        public static CertificateBundle GetCertificateFromAzureVault()
        {
            // Unlike the other two getters, this one does not refresh CLIENTSECRET before building
            // the client.
            Logging.Log("GetCetificateFromAzureVault method - started.", Logging.LogLevel.Info);
            kvc = new KeyVaultClient(GetToken);

            CertificateBundle certificateBundle = Task.Run(() =>
            {
                return kvc.GetCertificateAsync(CertificateUrl);
            }).ConfigureAwait(false)
            .GetAwaiter()
            .GetResult();
            Logging.Log("GetCetificateFromAzureVault method - completed.", Logging.LogLevel.Info);
            return certificateBundle;

        }

    }
}
