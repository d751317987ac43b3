// Stands in for the phone's network: every request the app (through Flurl) or the web view sends,
// whatever host it names, goes to the server replacement at Host.ServerUrl, path and query kept.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Flurl.Http.Configuration;

namespace PhoneHost
{
    public class RoutedHttpClientFactory : DefaultHttpClientFactory
    {
        public override HttpMessageHandler CreateMessageHandler() => new Routing(true);
    }

    /// <summary>Rewrites each request's scheme, host and port to the server replacement's.</summary>
    public class Routing : DelegatingHandler
    {
        /// <summary>The web view's client: cookies shared, redirects left to the browser.</summary>
        internal static readonly HttpClient Client = new HttpClient(new Routing(false));

        public Routing(bool followRedirects)
        {
            InnerHandler = new HttpClientHandler { CookieContainer = Host.Cookies, AllowAutoRedirect = followRedirects };
        }

        public static Uri Route(Uri uri)
        {
            var server = new Uri(Host.ServerUrl);
            return new UriBuilder(uri) { Scheme = server.Scheme, Host = server.Host, Port = server.Port }.Uri;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.RequestUri = Route(request.RequestUri);
            return base.SendAsync(request, cancellationToken);
        }
    }
}
