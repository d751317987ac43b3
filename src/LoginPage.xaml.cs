/*
 * Runs the login screen: the login button checks that both trimmed fields are non-empty and calls
 * Login, which posts the credentials as a password-grant form to the shop's token endpoint. On
 * success it stores the user name, password and access token in Config, then navigates. Register
 * and forgot-password taps log an analytics event and push their pages. The hardware back button
 * is routed to the custom navigation bar.
 */
using Flurl;
using Flurl.Http;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Acr.UserDialogs;

using FormsPlugin.Iconize;
using Solritra.Translation;
using Microsoft.Azure.Mobile.Analytics;

namespace Solritra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : Common.BasePage
    {
        public LoginPage()
        {
            // The built-in bar is hidden; back handling goes through customNavigationBar instead,
            // as in OnBackButtonPressed.
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
        }

        async void OnLogin(object sender, EventArgs e)
        {
            // Trimming makes input of only spaces count as empty, and the trimmed password is what
            // gets sent.
            var username = usernameText.Text.Trim();
            var password = passwordText.Text.Trim();

            if (username.Length == 0 || password.Length == 0)
            {
                await DisplayAlert("", AppResources.ValidateLogin, "OK");
                return;
            }

            // The returned string is ignored here, because Login already reports failures itself.
            await Login(username, password);

        }

        void OnRegister(object sender, EventArgs e)
        {
            // The event value is whatever Config.Username holds, which Login sets on each
            // successful sign-in.
            Analytics.TrackEvent("Login Events", new Dictionary<string, string> {
                { "Register Clicked", Config.Username }
            });

            var page = new RegisterPage();
            Navigation.PushAsync(page);
        }

        void OnForgotPassword(object sender, EventArgs e)
        {
            Analytics.TrackEvent("Login Events", new Dictionary<string, string> {
                { "Forget Password", Config.Username }
            });

            var page = new ForgotPasswordPage();
            Navigation.PushAsync(page);
        }

        /// <summary>
        /// Returns "" on success and the exception message on failure; the loading overlay stays up
        /// for the whole call and is hidden in finally on every path.
        /// </summary>
        public async Task<string> Login(String username, String password)
        {
            UserDialogs.Instance.ShowLoading();

            try
            {
                // AllowHttpStatus("400") makes a 400 reply readable as a body instead of an
                // exception, so its error_description can be shown; other failing statuses throw
                // and go to catch.
                var responseString = await "https://b2b.shop.example/api/".AppendPathSegment("token").AllowHttpStatus("400").PostUrlEncodedAsync(new
                {
                    username = username,
                    password = password,
                    grant_type = "password",
                    LanguageID = Config.LanguageID
                }).ReceiveString();

                var response = JsonConvert.DeserializeObject<JObject>(responseString);

                // A response without access_token (a refused login answers 400 with its
                // error_description) is treated as a failure and goes through the same catch path
                // as network errors.
                if (response["access_token"] != null)
                {
                    // Credentials are saved before navigating, so the next page can already use
                    // the token.
                    Config.Username = username;
                    Config.Password = password;
                    Config.AccessToken = response["access_token"].ToString();

                    // If pages are on the navigation stack below it, the login page returns to the
                    // page that opened it. Otherwise (it is the root, or not shown) it replaces the
                    // app root with the buy page inside a styled navigation page.
                    if (Navigation.NavigationStack.Count > 1)
                    {
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        var page = new IconNavigationPage(new BuyPage());
                        page.Style = (Xamarin.Forms.Style)Application.Current.Resources["NaviBarStyle"];

                        App.Current.MainPage = page;
                    }

                    Analytics.TrackEvent("Login Events", new Dictionary<string, string> {
                        { "Login Success", Config.Username }
                    });

                    return "";
                } else
                {
                    // Falls back to the generic server error text when the reply has no
                    // error_description.
                    throw new Exception((string)response["error_description"] ?? AppResources.ServerError);
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, AppResources.UnableLogin);
                return ex.Message;
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            customNavigationBar.OnBack(this, null);

            // Returning true stops the default back navigation.
            return true;
        }
    }
}
