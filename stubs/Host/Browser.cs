// Stands in for Android's WebView (the Forms WebViewRenderer): loads a web view's source through the
// routed HTTP, follows redirects, auto-submitting forms and redirect pages as a browser would, keeps
// the history for GoBack, and reports Navigating/Navigated on the UI thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PhoneHost
{
    static class Browser
    {
        // Each web view's history, the page shown last.
        static readonly ConditionalWeakTable<WebView, List<string>> histories = new ConditionalWeakTable<WebView, List<string>>();
        static bool ownChange;

        public static void Watch(WebView view)
        {
            if (histories.TryGetValue(view, out _))
            {
                return;
            }
            histories.Add(view, new List<string>());
            view.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == WebView.SourceProperty.PropertyName && !ownChange)
                {
                    Host.Post(() => Load(view));
                }
            };
            ((IWebViewController)view).GoBackRequested += (s, e) => Host.Post(() => GoBack(view));
            if (view.Source != null)
            {
                Host.Post(() => Load(view));
            }
        }

        static void Load(WebView view)
        {
            if (view.Source is UrlWebViewSource url)
            {
                Navigate(view, url.Url, null, WebNavigationEvent.NewPage);
            }
            else if (view.Source is HtmlWebViewSource html)
            {
                var next = NextPage(html.Html, html.BaseUrl ?? "about:blank") ?? (html.BaseUrl ?? "about:blank", null);
                Navigate(view, next.Item1, next.Item2, WebNavigationEvent.NewPage);
            }
        }

        static void GoBack(WebView view)
        {
            var history = histories.GetOrCreateValue(view);
            if (history.Count > 1)
            {
                history.RemoveAt(history.Count - 1);
                Navigate(view, history[history.Count - 1], null, WebNavigationEvent.Back);
            }
        }

        /// <summary>One page load: Navigating (which may cancel), the fetch, Navigated; then where the page itself sends the browser.</summary>
        public static async void Navigate(WebView view, string url, IDictionary<string, string> form, WebNavigationEvent kind, int depth = 0)
        {
            var controller = (IWebViewController)view;
            var navigating = new WebNavigatingEventArgs(kind, new UrlWebViewSource { Url = url }, url);
            controller.SendNavigating(navigating);
            if (navigating.Cancel)
            {
                return;
            }
            string html = null;
            var result = WebNavigationResult.Success;
            if (url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    (url, html) = await Fetch(url, form);
                }
                catch (Exception e)
                {
                    Console.WriteLine($"[Host] Web view failed to load {url}: {e.Message}");
                    result = WebNavigationResult.Failure;
                }
            }
            var history = histories.GetOrCreateValue(view);
            if (kind == WebNavigationEvent.Back)
            {
                history.RemoveAt(history.Count - 1);
            }
            history.Add(url);
            controller.CanGoBack = history.Count > 1;
            var source = new UrlWebViewSource { Url = url };
            if (html != null)
            {
                // As Android's renderer does, the source now names the page shown.
                ownChange = true;
                view.Source = source;
                ownChange = false;
            }
            Console.WriteLine($"[Host] Web view at {url} ({result})");
            controller.SendNavigated(new WebNavigatedEventArgs(kind, source, url, result));
            var next = depth < 10 ? NextPage(html, url) : null;
            if (next != null)
            {
                Navigate(view, next.Value.Item1, next.Value.Item2, WebNavigationEvent.NewPage, depth + 1);
            }
        }

        /// <summary>Sends the request, and follows the redirects by hand; gives the final address as the app named it.</summary>
        static async Task<(string, string)> Fetch(string url, IDictionary<string, string> form)
        {
            for (var hop = 0; ; hop++)
            {
                var request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (form != null)
                {
                    request.Content = new FormUrlEncodedContent(form);
                }
                var response = await Routing.Client.SendAsync(request);
                var location = response.Headers.Location;
                if ((int)response.StatusCode / 100 != 3 || location == null || hop == 10)
                {
                    return (url, await response.Content.ReadAsStringAsync());
                }
                var current = new Uri(url);
                var next = new Uri(current, location);
                if (next.Authority == Routing.Route(next).Authority)
                {
                    next = new UriBuilder(next) { Scheme = current.Scheme, Host = current.Host, Port = current.Port }.Uri;
                }
                url = next.ToString();
                if (response.StatusCode != HttpStatusCode.TemporaryRedirect && (int)response.StatusCode != 308)
                {
                    form = null;
                }
            }
        }

        /// <summary>
        /// Where a page sends the browser by itself: a form it submits on load (its fields sent to its
        /// action), a meta refresh, or a script that sets location.
        /// </summary>
        static (string, IDictionary<string, string>)? NextPage(string html, string baseUrl)
        {
            // This stub runs no script and recognises only these three patterns in the page text;
            // Android's web view runs the page's JavaScript instead.
            var form = Regex.Match(html ?? "", @"<form\b[^>]*>", RegexOptions.IgnoreCase);
            if (form.Success && html.Contains(".submit()"))
            {
                var attributes = Attributes(form.Value);
                var fields = Regex.Matches(html, @"<input\b[^>]*>", RegexOptions.IgnoreCase).Select(m => Attributes(m.Value))
                    .Where(a => a.ContainsKey("name")).GroupBy(a => a["name"]).ToDictionary(g => g.Key, g => g.Last().GetValueOrDefault("value", ""));
                var action = Resolve(baseUrl, attributes.GetValueOrDefault("action", baseUrl));
                if (attributes.GetValueOrDefault("method", "get").Equals("post", StringComparison.OrdinalIgnoreCase))
                {
                    return (action, fields);
                }
                return (action.Split('?')[0] + "?" + new FormUrlEncodedContent(fields).ReadAsStringAsync().Result, null);
            }
            var target = Regex.Match(html ?? "", @"http-equiv\s*=\s*[""']?refresh[^>]*content\s*=\s*[""']?\d*\s*;\s*url\s*=\s*([^""'>]+)"
                + @"|location(?:\.href)?\s*=\s*[""']([^""']+)[""']|location\.replace\(\s*[""']([^""']+)[""']", RegexOptions.IgnoreCase);
            var url = target.Groups.Cast<Group>().Skip(1).FirstOrDefault(g => g.Success)?.Value.Trim();
            return url == null ? null : (Resolve(baseUrl, WebUtility.HtmlDecode(url)), null);
        }

        static Dictionary<string, string> Attributes(string tag)
        {
            return Regex.Matches(tag, @"([\w-]+)\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))").GroupBy(m => m.Groups[1].Value.ToLowerInvariant())
                .ToDictionary(g => g.Key, g => WebUtility.HtmlDecode(string.Concat(g.First().Groups.Cast<Group>().Skip(2).Select(v => v.Value))));
        }

        static string Resolve(string baseUrl, string url)
        {
            return Uri.TryCreate(baseUrl, UriKind.Absolute, out var b) && Uri.TryCreate(b, url, out var u) ? u.ToString() : url;
        }
    }
}
