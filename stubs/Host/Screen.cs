// Stands in for the Xamarin.Forms Android platform's renderers: a page put on screen gets its platform
// enabled (so its alerts go out) and Appearing/Disappearing as Android sends them, and each web view
// is handed to the browser.
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace PhoneHost
{
    static class Screen
    {
        public static void Attach(Application app)
        {
            app.DescendantAdded += (s, e) => Add(e.Element);
            app.PageAppearing += (s, page) => Add(page);
            Track(app, nameof(Application.MainPage), () => Top(app));
            app.ModalPushing += (s, e) => Top(app)?.SendDisappearing();
            app.ModalPushed += (s, e) => Show(e.Modal);
            app.ModalPopped += (s, e) =>
            {
                e.Modal.SendDisappearing();
                Show(Top(app));
            };
            foreach (var element in app.Descendants())
            {
                Add(element);
            }
        }

        public static Page Top(Application app)
        {
            var modals = app.MainPage?.Navigation.ModalStack ?? new List<Page>();
            return modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage;
        }

        public static void Show(Page page)
        {
            if (page != null)
            {
                Add(page);
                page.SendAppearing();
            }
        }

        // The page shown by owner changes with its property: the old one disappears, the new one appears.
        static void Track(BindableObject owner, string property, System.Func<Page> shown)
        {
            owner.PropertyChanging += (s, e) =>
            {
                if (e.PropertyName == property)
                {
                    shown()?.SendDisappearing();
                }
            };
            owner.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == property)
                {
                    Show(shown());
                }
            };
        }

        static void Add(Element element)
        {
            if (element is WebView view)
            {
                Browser.Watch(view);
            }
            if (element is Page page && !page.IsPlatformEnabled)
            {
                page.IsPlatformEnabled = true;
                if (page is NavigationPage navigation)
                {
                    Track(navigation, nameof(NavigationPage.CurrentPage), () => navigation.CurrentPage);
                }
                foreach (var child in page.Descendants())
                {
                    Add(child);
                }
            }
        }
    }
}
