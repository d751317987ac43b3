/*
 * A profile tab page that shows either a login button or the account buttons, depending on whether
 * a user is loaded, and opens other pages for profile, address, products, orders, guide, language,
 * reseller sign-up and contact. The constructor sets the version label and the button visibility.
 * OnAppearing reloads the user when a login was started, or when an access token exists but no
 * user is loaded, and then refreshes the buttons. Logout opens a web page that carries the encoded
 * username, with a loading dialog shown while it is pushed. Each button handler except login
 * records an analytics event before it navigates.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Azure.Mobile.Analytics;
using Solritra.Common;
using Solritra.Translation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Solritra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : BasePage
    {
        /// <summary>
        /// Set by OnLogin and cleared by OnAppearing only after a fetch and UI refresh finish. It
        /// forces a user fetch on the next appearance even when a user is already cached.
        /// </summary>
        bool isLoggingIn;
        public ProfilePage()
        {
            InitializeComponent();
            versionText.Text = $"v{DependencyService.Get<INative>().AppVersionName}";
            InitUI();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // With a token and no cached user, the user is fetched. With no token and no login
                // in progress, nothing is fetched and the current buttons stay as they are.
                if (isLoggingIn || (!String.IsNullOrEmpty(Config.AccessToken) && currentUser == null))
                {
                    currentUser = await GetCurrentUser();
                    InitUI();
                    // If GetCurrentUser throws, this line is skipped, so the flag stays true and
                    // the next appearance tries again.
                    isLoggingIn = false;
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, "Error");
            }
        }

        void InitUI()
        {
            becomeResellerButton.IsVisible = true;
            // The button is hidden when there is no user or the user's vendor is a reseller. A
            // signed-in user whose vendor is null still sees it.
            if (currentUser == null || (currentUser != null && currentUser.vendor != null && currentUser.vendor.IsReseller))
                becomeResellerButton.IsVisible = false;

            // The login button and the account buttons are exclusive: exactly one of the two
            // groups is visible for any value of currentUser.
            loginButton.IsVisible = currentUser == null;
            myProfileButton.IsVisible = currentUser != null;
            myAddressButton.IsVisible = currentUser != null;
            myProductsButton.IsVisible = currentUser != null;
            myOrdersButton.IsVisible = currentUser != null;
            logoutButton.IsVisible = currentUser != null;
        }

        async void OnLogin(object sender, EventArgs e)
        {
            try
            {
                // Set before the await, so OnAppearing fetches the user again when the page
                // returns, whatever the token state is.
                isLoggingIn = true;
                currentUser = await GetCurrentUser();
                // A null result leaves the buttons as they were, so the login button stays
                // visible.
                if (currentUser != null)
                {
                    InitUI();
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, "Error");
            }
        }

        async void OnLogout(object sender, EventArgs e)
        {
            Analytics.TrackEvent("Profile Tab Events", new Dictionary<string, string>{
                    {"Button Clicked", "Logout"}
                });
            // The handler itself only opens the logout web page through LogoutForum. It does not
            // change the cached user or the buttons.
            await LogoutForum();
        }

        void OnProfile(object sender, EventArgs e)
        {
            Analytics.TrackEvent("Profile Tab Events", new Dictionary<string, string>{
                    {"Button Clicked", "Edit Profile"}
                });
            EditProfilePage pge = new EditProfilePage();
            Navigation.PushAsync(pge);
        }

        void OnAddress(object sender, EventArgs e)
        {
            Analytics.TrackEvent("Profile Tab Events", new Dictionary<string, string>{
                    {"Button Clicked", "Edit Address"}
                });
            MyAddressPage pge = new MyAddressPage("");
            Navigation.PushAsync(pge);
        }

        void OnEditProduct(object sender, EventArgs e)
        {
            Analytics.TrackEvent("Profile Tab Events", new Dictionary<string, string>{
                    {"Button Clicked", "Edit Product"}
                });
            MyProductListPage pge = new MyProductListPage();
            Navigation.PushAsync(pge);
        }

        void OnOrder(object sender, EventArgs e)
        {
            Analytics.TrackEvent("Profile Tab Events", new Dictionary<string, string>{
                    {"Button Clicked", "View Order"}
                });
            MyOrderPage pge = new MyOrderPage();
            Navigation.PushAsync(pge);
        }

        void OnGuide(object sender, System.EventArgs e)
        {
            Analytics.TrackEvent("Guide Clicked", new Dictionary<string, string>{
                    {"Source", "Profile Page"}
                });
            // The guide address depends on the current language setting, like the contact address
            // in OnContactUs.
            var url = Helper.GetUserGuideURL(Config.Language);
            WebviewPage pge = new WebviewPage(url, AppResources.Guide, false, true);
            Navigation.PushAsync(pge);
        }

        void OnLanguage(object sender, System.EventArgs e)
        {
            Analytics.TrackEvent("Profile Tab Events", new Dictionary<string, string>{
                    {"Button Clicked", "Change Language"}
                });
            ChooseLanguagePage pge = new ChooseLanguagePage();
            Navigation.PushAsync(pge);
        }

        void OnBecomeReseller(object sender, System.EventArgs e)
        {
            Analytics.TrackEvent("Profile Tab Events", new Dictionary<string, string>{
                    {"Button Clicked", "Become Reseller"}
                });
            // The reseller page is given generated HTML instead of a URL, so WebviewPage receives
            // an HtmlWebViewSource.
            HtmlWebViewSource html = new HtmlWebViewSource();
            html.Html = Helper.RedirectToShoppingCartWeb("/resellerregister");
            Navigation.PushAsync(new WebviewPage(html, AppResources.BecomeReseller, false));
        }

        void OnContactUs(object sender, System.EventArgs e)
        {
            Analytics.TrackEvent("Profile Tab Events", new Dictionary<string, string>{
                    {"Button Clicked", "Contact Us"}
                });
            var url = Helper.GetContactUsUrl(Config.Language);
            WebviewPage pge = new WebviewPage(url, AppResources.ContactUs, false, true);
            Navigation.PushAsync(pge);
        }

        async Task LogoutForum()
        {
            try
            {
                // The dialog is shown before the URL is built. The finally block hides it even if
                // building the URL or pushing the page throws.
                UserDialogs.Instance.ShowLoading();
                var url = "https://b2b.marketplace.example/sso/logout.php";
                //add the SSO logout param
                url += string.Format("?app_username={0}", System.Net.WebUtility.UrlEncode(Config.Username));

                // The username is URL-encoded so that spaces or ampersands cannot break the query.
                // For example, "a b&c" is sent as a+b%26c.
                WebviewPage pge = new WebviewPage(url, AppResources.Logout, false, true);
                await Navigation.PushAsync(pge);
            }
            catch (Exception ex)
            {
                HandleException(ex, "Error");
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }
    }
}
