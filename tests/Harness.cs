using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using PhoneHost;
using Plugin.Settings;
using Stubs;
using Xamarin.Forms;
using Xunit;

// The host stand-in is one per process (Application.Current, the UI thread), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test gets a fresh server on a free loopback port, the host pointed at it, settings in a temporary
    /// file, and (through Start) the app as a phone starts it. Helpers drive it as a user would.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        protected readonly WebApplication server;
        protected readonly string settingsFile = Path.GetTempFileName();

        protected AppTest()
        {
            server = Server.Start(0);
            Host.Start(server.Urls.First());
            File.Delete(settingsFile);
            CrossSettings.FilePath = settingsFile;
            // A fresh process starts on the market tab; an earlier test may have left another one.
            Solritra.Common.Footer.SelectedTab = Solritra.Config.Tabs.Market;
            // Likewise no popup open, no customer read and no cart.
            Host.Run(() =>
            {
                while (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                }
            });
            Solritra.Common.BasePage.currentUser = null;
            Solritra.Common.BasePage.cartItems = null;
        }

        protected ServerState State => server.Services.GetRequiredService<ServerState>();

        /// <summary>Reads the server's state under its lock, since the app's calls may be changing it meanwhile.</summary>
        protected T OnServer<T>(Func<ServerState, T> read)
        {
            lock (State)
            {
                return read(State);
            }
        }

        /// <summary>Starts the app; with a language given, as a later start after that language was chosen.</summary>
        protected Solritra.App Start(string language = null, int languageId = 1)
        {
            if (language != null)
            {
                Solritra.Config.Language = language;
                Solritra.Config.LanguageID = languageId;
                Solritra.Config.HasChosenLanguage = true;
            }
            return Host.Load(() => new Solritra.App());
        }

        /// <summary>Logs the seed's customer in through the server's token call, and keeps the session as the login page does.</summary>
        protected void LogIn()
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = "0123456789", ["password"] = "secret123", ["grant_type"] = "password" });
            var reply = new HttpClient().PostAsync(server.Urls.First() + "/api/token", form).Result.Content.ReadAsStringAsync().Result;
            Solritra.Config.AccessToken = (string)JObject.Parse(reply)["access_token"];
            Solritra.Config.Username = "0123456789";
            Solritra.Config.Password = "secret123";
        }

        protected static Page Current => Host.CurrentPage;

        /// <summary>Taps a bottom tab on the page shown and waits for that tab's root.</summary>
        protected static T ShowTab<T>(string button) where T : Page
        {
            Host.Run(() => Current.FindByName<Solritra.Common.Footer>("footer").FindByName<Button>(button).SendClicked());
            var page = WaitForPage<T>();
            Assert.Same(page, ((NavigationPage)Host.MainPage).RootPage);
            return page;
        }

        /// <summary>Waits, up to ten seconds, until the page on screen is a T, and gives it.</summary>
        protected static T WaitForPage<T>() where T : Page
        {
            Assert.True(Host.WaitFor(() => Host.CurrentPage is T), $"expected {typeof(T).Name}, saw {Host.Run(() => Host.CurrentPage)?.GetType().Name}");
            return (T)Host.Run(() => Host.CurrentPage);
        }

        /// <summary>Waits until an alert with this title (or message) has been shown, and gives it.</summary>
        protected static Dialog WaitForAlert(string text)
        {
            Assert.True(Host.WaitFor(() => Host.Dialogs.Any(d => d.Title == text || d.Message == text)),
                $"no alert '{text}'; shown: {string.Join("; ", Host.Dialogs)}");
            return Host.Dialogs.Last(d => d.Title == text || d.Message == text);
        }

        /// <summary>The control the page names x:Name.</summary>
        protected static T Find<T>(Page page, string name) where T : Element => Host.Run(() => page.FindByName<T>(name));

        protected static void Type(Page page, string entry, string text) => Host.Run(() => Find<InputView>(page, entry).Text = text);

        protected static void Click(Page page, string button) => Host.Run(() => Find<Button>(page, button).SendClicked());

        /// <summary>Taps the visible button with this text, as a user who reads the screen.</summary>
        protected static void Tap(Element page, string text) => Host.Run(() => Descendants(page).OfType<Button>().First(b => b.Text == text && b.IsVisible).SendClicked());

        protected static System.Collections.Generic.IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(element.LogicalChildren.SelectMany(Descendants));

        /// <summary>Taps the view as a user would: the nearest tap gesture of it or its parents.</summary>
        protected static void TapOn(View view) => Host.Run(() =>
        {
            Element e = view;
            while (!(e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()))
                e = e.Parent;
            ((View)e).GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped((View)e);
        });

        /// <summary>Taps the first thing that takes taps inside the view.</summary>
        protected static void TapIn(Element view) => Host.Run(() =>
        {
            var target = Descendants(view).OfType<View>().First(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
            target.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(target);
        });

        /// <summary>The text of the label the page names x:Name.</summary>
        protected static string Text(Page page, string label) => Host.Run(() => Find<Label>(page, label).Text);

        /// <summary>Runs the toolbar item with this text, as a tap on it does (its command, its Clicked handlers).</summary>
        protected static void Toolbar(Page page, string text) => Host.Run(() => ((IMenuItemController)page.ToolbarItems.First(t => t.Text == text)).Activate());

        /// <summary>Opens and closes a picker on this choice of its ItemsSource, as a user does.</summary>
        protected static void Pick(Page page, string picker, Func<object, bool> choice) => Host.Run(() =>
        {
            var p = Find<Picker>(page, picker);
            p.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            p.SelectedItem = p.ItemsSource.Cast<object>().First(choice);
            p.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        });

        public void Dispose()
        {
            Host.Run(() => Application.Current = null);
            server.DisposeAsync().AsTask().Wait();
            CrossSettings.FilePath = null;
            File.Delete(settingsFile);
        }
    }
}
