// The host's part, as a phone's activity does it: starts the host stand-in pointed at the server setting
// (APP_SERVER_URL), creates the app, runs its start, and prints what the screen shows. Each line typed on
// the standard input taps the button with that text on the page shown; the end of the input closes the app.
using System;
using System.Linq;
using System.Threading;
using PhoneHost;
using Xamarin.Forms;

namespace Start
{
    public static class Program
    {
        public static void Main()
        {
            Host.Start();
            Console.WriteLine($"[start] server {Host.ServerUrl}");
            Host.Load(() => new Solritra.App());
            Show();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var text = line.Trim();
                var button = Host.Run(() => Buttons(Host.CurrentPage).FirstOrDefault(b => string.Equals(b.Text, text, StringComparison.OrdinalIgnoreCase)));
                if (button == null)
                {
                    Console.WriteLine($"[start] no button '{text}' on this page");
                    continue;
                }
                Host.Run(() => button.SendClicked());
                Show();
            }
        }

        // Lets the page load what it asks the server for, then prints the page, its buttons, the alerts and the
        // addresses opened so far.
        static int dialogsShown, urisShown;

        static void Show()
        {
            Thread.Sleep(2000);
            Host.Run(() =>
            {
                var page = Host.CurrentPage;
                Console.WriteLine($"[start] page: {page?.GetType().Name} '{page?.Title}'");
                Console.WriteLine("[start] buttons: " + string.Join(" | ", Buttons(page).Where(b => b.IsVisible && !string.IsNullOrEmpty(b.Text)).Select(b => b.Text)));
            });
            foreach (var dialog in Host.Dialogs.Skip(dialogsShown))
            {
                dialogsShown++;
                Console.WriteLine($"[start] {dialog}");
            }
            foreach (var uri in Host.OpenedUris.Skip(urisShown))
            {
                urisShown++;
                Console.WriteLine($"[start] opened {uri}");
            }
        }

        static System.Collections.Generic.IEnumerable<Button> Buttons(Element page)
        {
            return page == null ? Enumerable.Empty<Button>() : page.LogicalChildren.SelectMany(Descendants).OfType<Button>();
        }

        static System.Collections.Generic.IEnumerable<Element> Descendants(Element element)
        {
            return new[] { element }.Concat(element.LogicalChildren.SelectMany(Descendants));
        }
    }
}
