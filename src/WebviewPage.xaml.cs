/*
 * Hosts a web view that loads either a URL or inline HTML and reacts to the pages it reaches by
 * matching substrings of each URL. Phone and SMS links are handed to the device, and certain pages
 * pop this page, log out, or replace it with a receipt or order page. Two flags carry state
 * between events: isGoBack is set by GoBack and cleared at the end of OnNavigated, while isMaybank
 * is set when the bank site is reached and cleared on its return URL. On some platforms,
 * OnNavigating calls OnNavigated itself after a delay.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace Solritra
{
    public partial class WebviewPage : Solritra.Common.BasePage
    {

        /// <summary>
        /// Set by GoBack so that the next arrival at board.php closes this page instead of
        /// reloading the forum; it is reset after every other navigated URL.
        /// </summary>
        bool isGoBack = false;
        /// <summary>
        /// Read only on iOS, where it makes OnNavigating raise a synthetic Navigated event for the
        /// bank return URL.
        /// </summary>
        bool isMaybank = false;

        public WebviewPage(string url, string title,bool showToolbar = false,bool showFooter= true)
        {
            InitializeComponent();

            Title = title;

            commonWebView.Source = url;
            ShowHideToolbar(showToolbar);

            // The HTML overload takes no footer argument, so there the footer keeps its XAML
            // visibility.
            footer.IsVisible = showFooter;
        }

        public WebviewPage(HtmlWebViewSource html, string title, bool showToolbar = false)
        {
            InitializeComponent();

            Title = title;

            commonWebView.Source = html;
            ShowHideToolbar(showToolbar);
        }

        protected override bool OnBackButtonPressed()
        {
            // GoBack returns true in every case, so the hardware back button is consumed here.
            if (GoBack()){ return true; }
            return base.OnBackButtonPressed();
        }

        void OnCancel(object sender, EventArgs args)
        {
            // Pops the modal page when one is open, otherwise the pushed page.
            if (Navigation.ModalStack.Count > 0)
                Navigation.PopModalAsync();
            else
                Navigation.PopAsync();
        }

        async  void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            LoadingLabel.IsVisible = true;

            // Any URL containing '#' hides the label again at once.
            if (e.Url.Contains("#"))
                LoadingLabel.IsVisible = false;

            if(e.Url.Contains("sms:") || e.Url.Contains("tel:"))
            {
                Device.OpenUri(new Uri(e.Url));
                // Cancelling stops the web view from loading the sms: or tel: link after the
                // device has been given it.
                e.Cancel = true;
                return;
            }

            if(Device.RuntimePlatform == "Android")
            {
                var source = ((WebView)sender).Source;
                // On Android, inline HTML sources get a synthesized Navigated event after 5
                // seconds, so the URL checks run and the loading label is hidden.
                if(source.GetType() == typeof(HtmlWebViewSource))
                {
                    await Task.Delay(TimeSpan.FromSeconds(5));
                    OnNavigated(sender, new WebNavigatedEventArgs(e.NavigationEvent, e.Source, e.Url, WebNavigationResult.Success));
                }
            }
            if(Device.RuntimePlatform == "iOS")
            {
                if(isMaybank && e.Url.Contains("processMesgFromSBIBanks"))
                {
                    await Task.Delay(TimeSpan.FromSeconds(2));
                    OnNavigated(sender, new WebNavigatedEventArgs(e.NavigationEvent, e.Source, e.Url, WebNavigationResult.Success));
                }
            }
            
        }

        void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            if (e.Url.Contains("facebook.com"))
            {
                string accessToken = ExtractAccessTokenFromURL(e.Url);
                if (!string.IsNullOrEmpty(accessToken))
                {
                                               
                }
            }
            else if (e.Url.Contains("board.php"))
            {
                
                if(isGoBack)
                {
                    if (Navigation.ModalStack.Count > 0)
                        Navigation.PopModalAsync();
                    else
                        Navigation.PopAsync();
                    return;
                }
                else
                {
                    SetURL(Config.FORUM_URL);
                }

            }
            else if (e.Url.Contains("logout.php"))
            {
                Logout(true);
            }
            else if (e.Url.Contains("completed") || e.Url.Contains("orderdetails")) // return from payment
            {
                // The id is the last '/' segment: ".../orderdetails/123" gives "123", while a
                // trailing slash gives an empty id.
                string[] urlArr = e.Url.Split('/');
                string id = urlArr[urlArr.Length - 1];

                Navigation.PushAsync(new ReceiptPage(id));
                // Pushing before removing leaves the receipt on top, with this page gone from the
                // stack beneath it.
                Navigation.RemovePage(this);
            }
            else if (e.Url.Contains("maybank2u.com.my"))
            {
                isMaybank = true;
            }
            else if (e.Url.Contains("processMesgFromSBIBanks"))
            {
                isMaybank = false;
                Navigation.PushAsync(new MyOrderPage());
                Navigation.RemovePage(this);
            }

            // Reached for every URL except the board.php go-back case, which returns early.
            isGoBack = false;
            LoadingLabel.IsVisible = false;
        }

        void OnBack(object sender, EventArgs e)
        {
            GoBack();
        }

        string ExtractAccessTokenFromURL(string url)
        {
            if (url.Contains("access_token") && url.Contains("expires_in"))
            {
                // With the login-success prefix stripped, the token is the first '&' segment minus
                // "access_token=", so "access_token=abc&expires_in=60" gives "abc".
                string uri = url.Replace("https://www.facebook.com/connect/login_success.html#", "");
                string[] dicUri = uri.Split('&');
                string key = dicUri[0];
                key = key.Replace("access_token=", "");
                return key;
            }
            return string.Empty;
        }

        public void SetURL(string url)
        {
           
            commonWebView.Source = url;
            LoadingLabel.IsVisible = true;
        }

        void ShowHideToolbar(bool showToolbar)
        {
            // The system navigation bar and the custom toolbarLayout are shown one or the other,
            // never both.
            NavigationPage.SetHasNavigationBar(this, !showToolbar);
            toolbarLayout.IsVisible = showToolbar;
            titleLabel.Text = Title;
            header.SetSelectedTab(this);
        }

        bool GoBack()
        {
            // The flag is set before navigating so that OnNavigated sees it; with no history, the
            // page closes instead.
            isGoBack = true;
            if (commonWebView.CanGoBack)
                commonWebView.GoBack();
            else
                OnCancel(this, EventArgs.Empty);
            return true;
        }
    }
}
