/*
 * Starts ixdeVan.exe for each test and checks the JSON answers of its web server at the address
 * named in the exe's config.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace tests
{
    // ixdeVan.exe starts MainProgram, whose WebServer answers on the configured address.
    public class IxdeVanTests : IDisposable
    {
        static readonly string exe = Suite.Exe("ixdeVan", "ixdeVan.exe");
        /// <summary>
        /// The WebServerUrl appSettings value from ixdeVan.exe.config; request paths are appended
        /// to it directly.
        /// </summary>
        static readonly string address = XDocument.Load(exe + ".config").Descendants("add").First(a => (string)a.Attribute("key") == "WebServerUrl").Attribute("value").Value;
        /// <summary>
        /// xUnit builds a new instance per test, so each test starts its own service and Dispose
        /// kills it.
        /// </summary>
        readonly Process service = Suite.Start(exe, Suite.NewFolder());

        public void Dispose()
        {
            service.Kill();
            service.WaitForExit();
        }

        [Fact]
        public void ServiceRootAnswersWithItsStatus()
        {
            // Suite.Get retries while the freshly started service is not yet listening.
            var answer = Suite.Get(address);
            Assert.Equal(200, answer.Item1);
            Assert.Equal("{\"Status\":\"Running\"}", answer.Item2);
        }

        [Fact]
        public void UnknownPathAnswersWithHttpError()
        {
            var answer = Suite.Get(address + "no/such/path");
            Assert.Equal(404, answer.Item1);
            Assert.Contains("\"ResponseType\":\"Error\",\"Status\":404", answer.Item2);
        }
    }
}
