using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Dalrero.Server;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dalrero.Tests
{
    /// <summary>
    /// The server stand-in on a free loopback port, with the proxy setting pointed at it, as
    /// http_proxy does for the example.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        readonly WebApplication server;

        public ServerFixture()
        {
            server = VideoService.Create(new[] { "--urls", "http://127.0.0.1:0" });
            server.StartAsync().GetAwaiter().GetResult();
            Proxy = new WebProxy(server.Urls.First());
            UseProxy(Proxy);
        }

        public WebProxy Proxy { get; }

        public static void UseProxy(IWebProxy proxy)
        {
            WebRequest.DefaultWebProxy = proxy;
            HttpClient.DefaultProxy = proxy;
        }

        public void Dispose()
        {
            server.StopAsync().GetAwaiter().GetResult();
        }
    }

    [CollectionDefinition("app")]
    public sealed class AppCollection : ICollectionFixture<ServerFixture>
    {
    }
}
