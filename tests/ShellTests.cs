using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using PhoneHost;
using Plugin.Media;
using Solritra;
using Solritra.Common;
using Solritra.Translation;
using Xamarin.Forms;
using Xunit;

namespace Tests
{
    /// <summary>The tab bars, logging in and out, registering, the password, the profile and the addresses.</summary>
    public class ShellTests : AppTest
    {
        JObject Customer(string phone) => Host.Run(() => State.All("customers").FirstOrDefault(c => (string)c["username"] == phone));

        /// <summary>Starts as the seeded customer, logged in through the server, on the market home.</summary>
        void StartSignedIn()
        {
            LogIn();
            Start("en");
            WaitForPage<BuyPage>();
        }

        static string R(string key) => key.Length == 0 ? key : AppResources.ResourceManager.GetString(key) ?? key;

        [Fact]
        public void TabsOpenTheirRootsAndHeaderOpensBuySellAndNews()
        {
            StartSignedIn();

            ShowTab<ClinicPage>("clinicButton");
            ShowTab<ProfilePage>("profileButton");
            ShowTab<BuyPage>("marketButton");
            ShowTab<WikiSearchPage>("kbButton");
            Assert.Equal(Config.Tabs.KB, Footer.SelectedTab);

            Host.Run(() => ((Footer)Descendants(Current).First(e => e is Footer)).FindByName<Button>("marketButton").SendClicked());
            var buy = WaitForPage<BuyPage>();
            Host.Run(() => Find<Header>(buy, "header").FindByName<Button>("sellButton").SendClicked());
            WaitForPage<SellPage>();
            Host.Run(() => Find<Header>(Current, "header").FindByName<Button>("buyButton").SendClicked());
            buy = WaitForPage<BuyPage>();
            Host.Run(() => Find<Header>(buy, "header").FindByName<Button>("newsButton").SendClicked());
            var news = WaitForPage<WebviewPage>();
            Assert.Single(Host.Run(() => Host.MainPage.Navigation.ModalStack));
            Assert.EndsWith("/blog", Host.Run(() => ((UrlWebViewSource)Find<WebView>(news, "commonWebView").Source).Url));
        }

        [Fact]
        public void LoginFromProfileStoresSessionAndReturns()
        {
            Start("en");
            WaitForPage<BuyPage>();
            var profile = ShowTab<ProfilePage>("profileButton");
            Click(profile, "loginButton");
            var login = WaitForPage<LoginPage>();

            Type(login, "usernameText", "0123456789");
            Type(login, "passwordText", "secret123");
            Tap(login, AppResources.Login);

            Assert.Same(profile, WaitForPage<ProfilePage>());
            Assert.True(Host.WaitFor(() => Find<Button>(profile, "logoutButton").IsVisible));
            Assert.Equal(1, Host.Run(() => State.Tokens[Config.AccessToken]));
            Assert.Equal("0123456789", Config.Username);
            Assert.Equal("secret123", Config.Password);
        }

        [Fact]
        public void LoginAsRootOfItsNavigationOpensMarket()
        {
            Start("en");
            WaitForPage<BuyPage>();
            var login = Host.Run(() => new LoginPage());
            Host.Run(() => Application.Current.MainPage = new FormsPlugin.Iconize.IconNavigationPage(login));
            WaitForPage<LoginPage>();

            Type(login, "usernameText", "0123456789");
            Type(login, "passwordText", "secret123");
            Tap(login, AppResources.Login);

            WaitForPage<BuyPage>();
            Assert.Equal(1, Host.Run(() => State.Tokens[Config.AccessToken]));
        }

        [Theory]
        [InlineData("0123456789", "", "", "ValidateLogin")]
        [InlineData("0123456789", "wrong", "UnableLogin", "The user name or password is incorrect.")]
        public void LoginRefusesEmptyFieldsAndWrongPassword(string phone, string password, string title, string message)
        {
            Start("en");
            WaitForPage<BuyPage>();
            Click(ShowTab<ProfilePage>("profileButton"), "loginButton");
            var login = WaitForPage<LoginPage>();

            Type(login, "usernameText", phone);
            Type(login, "passwordText", password);
            Tap(login, AppResources.Login);

            Assert.Equal(R(title), WaitForAlert(R(message)).Title);
            Assert.Same(login, Current);
            Assert.True(string.IsNullOrEmpty(Config.AccessToken));
        }

        [Fact]
        public void BackFromLoginOpensMarket()
        {
            Start("en");
            WaitForPage<BuyPage>();
            Click(ShowTab<ProfilePage>("profileButton"), "loginButton");
            var login = WaitForPage<LoginPage>();

            Host.Run(() => login.SendBackButtonPressed());

            WaitForPage<BuyPage>();
        }

        RegisterPage OpenRegister()
        {
            Start("en");
            WaitForPage<BuyPage>();
            Click(ShowTab<ProfilePage>("profileButton"), "loginButton");
            Tap(WaitForPage<LoginPage>(), AppResources.Register);
            var page = WaitForPage<RegisterPage>();
            Assert.True(Host.WaitFor(() => Find<Picker>(page, "rolePicker").ItemsSource != null));
            return page;
        }

        [Fact]
        public void RegisterCreatesGrowerAndLogsIn()
        {
            var page = OpenRegister();
            Assert.Equal(new[] { 12, 13, 14 }, Host.Run(() => Find<Picker>(page, "rolePicker").ItemsSource.Cast<CustomerRole>().Select(r => r.id)));
            Assert.Equal(new[] { 15, 16, 17 }, Host.Run(() => Find<Picker>(page, "plantPicker").ItemsSource.Cast<CustomerRole>().Select(r => r.id)));
            Assert.Equal("Farm size", Host.Run(() => Find<Picker>(page, "farmSizePicker").Title));
            Pick(page, "rolePicker", r => ((CustomerRole)r).id == 13);
            Assert.False(Host.Run(() => Find<Picker>(page, "plantPicker").IsVisible || Find<Picker>(page, "farmSizePicker").IsVisible));

            Type(page, "fullNameText", "Siti");
            Type(page, "phoneText", "0177777777");
            Type(page, "emailText", "siti@example.com");
            Type(page, "passwordText", "pass1");
            Pick(page, "rolePicker", r => ((CustomerRole)r).id == 14);
            Assert.True(Host.Run(() => Find<Picker>(page, "plantPicker").IsVisible && Find<Picker>(page, "farmSizePicker").IsVisible));
            Pick(page, "plantPicker", r => ((CustomerRole)r).id == 16);
            Pick(page, "farmSizePicker", v => ((CustomerAttributeValue)v).Id == 5);
            Host.Run(() => Find<Checkbox>(page, "agreeCheckbox").IsChecked = true);
            Tap(page, AppResources.Submit);

            WaitForAlert(AppResources.RegisterSucessfully);
            WaitForPage<BuyPage>();
            Assert.True(Host.WaitFor(() => !string.IsNullOrEmpty(Config.AccessToken)));
            var customer = Customer("0177777777");
            Assert.Equal((int)customer["id"], Host.Run(() => State.Tokens[Config.AccessToken]));
            Assert.Equal(new[] { 3, 5, 14, 16 }, customer["role_ids"].Select(i => (int)i));
            Assert.Equal("5", (string)customer["custom_attributes"][0]["value"]);
            var address = customer["addresses"].Single();
            Assert.Equal(("Siti", "0177777777", 52), ((string)address["FirstName"], (string)address["PhoneNumber"], (int)address["CountryId"]));
            Assert.Equal(("siti@example.com", "Siti", "pass1"), ((string)customer["email"], (string)customer["first_name"], (string)customer["password"]));
        }

        [Theory]
        [InlineData(0, "PleaseEnter MobilePhone")]
        [InlineData(1, "PleaseEnter Email")]
        [InlineData(2, "Email Invalid")]
        [InlineData(3, "PleaseEnter FullName")]
        [InlineData(4, "PleaseEnter Password")]
        [InlineData(5, "PleaseEnter Field")]
        [InlineData(6, "PleaseEnter Plant")]
        [InlineData(7, "PleaseEnter Farm size")]
        [InlineData(8, "PleaseAgree TnC")]
        public void RegisterChecksRunInOrder(int filled, string expected)
        {
            var page = OpenRegister();
            Action[] steps =
            {
                () => Type(page, "phoneText", "0177777777"),
                () => Type(page, "emailText", "siti@"),
                () => Type(page, "emailText", "siti@example.com"),
                () => Type(page, "fullNameText", "Siti"),
                () => Type(page, "passwordText", "pass1"),
                () => Pick(page, "rolePicker", r => ((CustomerRole)r).id == 14),
                () => Pick(page, "plantPicker", r => ((CustomerRole)r).id == 15),
                () => Pick(page, "farmSizePicker", v => ((CustomerAttributeValue)v).Id == 3),
            };
            foreach (var step in steps.Take(filled))
                step();

            Tap(page, AppResources.Submit);

            var words = expected.Split(' ', 2);
            WaitForAlert($"{R(words[0])} {R(words[1])}");
            Assert.Null(Customer("0177777777"));
        }

        [Fact]
        public void TermsLinkOpensTermsPage()
        {
            var page = OpenRegister();

            TapOn(Descendants(page).OfType<View>().First(v => v.GestureRecognizers.Any()));

            var terms = WaitForPage<WebviewPage>();
            Assert.Equal(AppResources.TnC, terms.Title);
            Assert.Contains("terms-of-service", Host.Run(() => ((UrlWebViewSource)Find<WebView>(terms, "commonWebView").Source).Url));
        }

        [Theory]
        [InlineData("farmer@example.com", "Email with instructions has been sent to you.", true)]
        [InlineData("", "PleaseEnter Email", false)]
        public void ForgotPasswordAnswersWithServerMessage(string email, string message, bool backToLogin)
        {
            Start("en");
            WaitForPage<BuyPage>();
            Click(ShowTab<ProfilePage>("profileButton"), "loginButton");
            var login = WaitForPage<LoginPage>();
            TapOn(Find<Label>(login, "retrievePasswordLabel"));
            var page = WaitForPage<ForgotPasswordPage>();

            Type(page, "emailText", email);
            Tap(page, AppResources.RetrievePassword);

            WaitForAlert(string.Join(" ", message.Split(' ').Select(R)));
            if (backToLogin)
                Assert.Same(login, WaitForPage<LoginPage>());
            else
                Assert.Same(page, Current);
        }

        [Fact]
        public void ProfileShowsMenuForGuestAndCustomer()
        {
            Start("en");
            WaitForPage<BuyPage>();
            var guest = ShowTab<ProfilePage>("profileButton");
            string[] visible(Page p) => Host.Run(() => new[] { "loginButton", "myProfileButton", "myAddressButton", "myProductsButton", "myOrdersButton", "becomeResellerButton", "logoutButton" }
                .Where(b => Find<Button>(p, b).IsVisible).ToArray());
            Assert.Equal(new[] { "loginButton" }, visible(guest));
            Assert.Equal($"v{typeof(App).Assembly.GetName().Version.ToString(3)}", Host.Run(() => Find<Label>(guest, "versionText").Text));

            State.Tokens["test-token"] = 1;
            Config.AccessToken = "test-token";
            var customer = ShowTab<ProfilePage>("profileButton");
            Assert.True(Host.WaitFor(() => Find<Button>(customer, "logoutButton").IsVisible));
            Assert.Equal(new[] { "myProfileButton", "myAddressButton", "myProductsButton", "myOrdersButton", "becomeResellerButton", "logoutButton" }, visible(customer));

            Host.Run(() => State.Find("customers", 1)["vendor_id"] = 2);
            BasePage.currentUser = null;
            var reseller = ShowTab<ProfilePage>("profileButton");
            Assert.True(Host.WaitFor(() => Find<Button>(reseller, "logoutButton").IsVisible));
            Assert.DoesNotContain("becomeResellerButton", visible(reseller));
        }

        [Theory]
        [InlineData("Guide", "/en/user-guide/")]
        [InlineData("ContactUs", "/en/contact-us/")]
        [InlineData("BecomeReseller", "resellerregister")]
        [InlineData("Language", null)]
        public void ProfileLinksOpenTheirPages(string button, string address)
        {
            StartSignedIn();
            var profile = ShowTab<ProfilePage>("profileButton");
            Assert.True(Host.WaitFor(() => Find<Button>(profile, "logoutButton").IsVisible));

            Tap(profile, R(button));

            if (address == null)
            {
                WaitForPage<ChooseLanguagePage>();
                return;
            }
            var web = WaitForPage<WebviewPage>();
            Assert.Equal(R(button), web.Title);
            var source = Host.Run(() => Find<WebView>(web, "commonWebView").Source);
            Assert.Contains(address, (source as UrlWebViewSource)?.Url ?? ((HtmlWebViewSource)source).Html);
            Assert.True(Host.WaitFor(() => !Find<Label>(web, "LoadingLabel").IsVisible));
        }

        [Fact]
        public void LogoutClearsSessionAndShowsLoginAgain()
        {
            StartSignedIn();
            var profile = ShowTab<ProfilePage>("profileButton");
            Assert.True(Host.WaitFor(() => Find<Button>(profile, "logoutButton").IsVisible));
            Host.Cookies.Add(new Uri(Host.ServerUrl), new System.Net.Cookie("session", "1"));

            Click(profile, "logoutButton");

            Assert.True(Host.WaitFor(() => Current is ProfilePage p && p != profile));
            Assert.True(Host.Run(() => Find<Button>(Current, "loginButton").IsVisible && !Find<Button>(Current, "logoutButton").IsVisible));
            Assert.True(string.IsNullOrEmpty(Config.AccessToken));
            Assert.Null(BasePage.currentUser);
            Assert.Empty(Host.Cookies.GetAllCookies().Where(c => !c.Expired));
        }

        EditProfilePage OpenEditProfile()
        {
            StartSignedIn();
            var profile = ShowTab<ProfilePage>("profileButton");
            Assert.True(Host.WaitFor(() => Find<Button>(profile, "myProfileButton").IsVisible));
            Click(profile, "myProfileButton");
            var page = WaitForPage<EditProfilePage>();
            Assert.True(Host.WaitFor(() => Find<Entry>(page, "fullNameText").Text == "Ali"));
            return page;
        }

        [Fact]
        public void EditProfileSavesNameEmailAndPhoto()
        {
            var page = OpenEditProfile();
            Assert.Equal(("0123456789", "farmer@example.com"), Host.Run(() => (Find<Label>(page, "phoneLabel").Text, Find<Entry>(page, "emailText").Text)));
            var photo = Path.Combine(Path.GetTempPath(), $"photo-{Guid.NewGuid():N}.png");
            File.WriteAllBytes(photo, new byte[] { 137, 80, 78, 71, 1, 2, 3 });
            CrossMedia.PickFilePath = photo;

            TapOn(Descendants(page).OfType<Label>().First(l => l.Text == AppResources.ChangePhoto));
            Assert.True(Host.WaitFor(() => Find<Image>(page, "profileImage").Source is StreamImageSource));
            Type(page, "fullNameText", "Ali Baba");
            Type(page, "emailText", "ali@example.com");
            Tap(page, AppResources.Save);

            WaitForAlert(AppResources.ProfileUpdated);
            WaitForPage<ProfilePage>();
            var customer = Customer("0123456789");
            Assert.Equal(("Ali Baba", "ali@example.com"), ((string)customer["first_name"], (string)customer["email"]));
            Assert.Equal(File.ReadAllBytes(photo), Host.Run(() => State.Pictures[(int)customer["image"]["id"]]));
            CrossMedia.PickFilePath = null;
            File.Delete(photo);
        }

        [Theory]
        [InlineData("fullNameText", "FullName")]
        [InlineData("emailText", "Email")]
        public void EditProfileNeedsNameAndEmail(string entry, string field)
        {
            var page = OpenEditProfile();

            Type(page, entry, " ");
            Tap(page, AppResources.Save);

            WaitForAlert($"{AppResources.PleaseEnter} {AppResources.ResourceManager.GetString(field)}");
            Assert.Equal("Ali", (string)Customer("0123456789")["first_name"]);
        }

        MyAddressPage OpenAddresses()
        {
            StartSignedIn();
            var profile = ShowTab<ProfilePage>("profileButton");
            Assert.True(Host.WaitFor(() => Find<Button>(profile, "myAddressButton").IsVisible));
            Click(profile, "myAddressButton");
            return WaitForPage<MyAddressPage>();
        }

        static EditAddressPage FillAddress(EditAddressPage page, int filled = 8)
        {
            Assert.True(Host.WaitFor(() => Find<Picker>(page, "statePicker").ItemsSource != null));
            Action[] steps =
            {
                () => Type(page, "fullNameEntry", "Ali"),
                () => Type(page, "phoneEntry", "60123"),
                () => Type(page, "phoneEntry", "0123456789"),
                () => Type(page, "emailEntry", "ali@"),
                () => Type(page, "emailEntry", "Ali@Example.com"),
                () => Type(page, "address1Entry", "3 Jalan Sawah"),
                () => Type(page, "postcodeEntry", "30000"),
                () => Type(page, "cityEntry", "Ipoh"),
                () => Pick(page, "statePicker", s => ((State)s).name == "Perak"),
            };
            foreach (var step in steps.Take(filled + 1))
                step();
            return page;
        }

        [Fact]
        public void AddressesListAddEditAndDelete()
        {
            var list = OpenAddresses();
            Assert.True(Host.WaitFor(() => Find<ListView>(list, "addressListView").ItemsSource?.Cast<Address>().Count() == 1));
            Assert.False(Host.Run(() => Find<Label>(list, "emptyLabel").IsVisible));

            TapOn(Find<Label>(list, "addAddressLabel"));
            var add = FillAddress(WaitForPage<EditAddressPage>());
            Type(add, "companyEntry", "Kebun Sdn Bhd");
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7 }, Host.Run(() => Find<Picker>(add, "statePicker").ItemsSource.Cast<State>().Select(s => s.id)));
            Toolbar(add, AppResources.Save);
            WaitForAlert(AppResources.ProfileUpdated);
            Assert.Same(list, WaitForPage<MyAddressPage>());
            Assert.True(Host.WaitFor(() => Find<ListView>(list, "addressListView").ItemsSource.Cast<Address>().Count() == 2));
            var added = (JObject)Customer("0123456789")["addresses"].Last;
            Assert.Equal(("3 Jalan Sawah", "Ipoh", 7, "Kebun Sdn Bhd"), ((string)added["Address1"], (string)added["City"], (int)added["StateProvinceId"], (string)added["Company"]));

            Host.Run(() => Find<ListView>(list, "addressListView").NotifyRowTapped(0, null));
            var edit = WaitForPage<EditAddressPage>();
            Assert.True(Host.WaitFor(() => (Find<Picker>(edit, "statePicker").SelectedItem as State)?.name == "Selangor"));
            Type(edit, "cityEntry", "Klang");
            Toolbar(edit, AppResources.Save);
            Assert.Same(list, WaitForPage<MyAddressPage>());
            Assert.Equal("Klang", (string)Customer("0123456789")["addresses"].First(a => (int)a["Id"] == 1)["City"]);

            Host.Run(() => Find<ListView>(list, "addressListView").NotifyRowTapped(0, null));
            var delete = WaitForPage<EditAddressPage>();
            Host.Answer(AppResources.Confirm);
            Toolbar(delete, AppResources.Delete);
            Assert.Same(list, WaitForPage<MyAddressPage>());
            Assert.True(Host.WaitFor(() => Find<ListView>(list, "addressListView").ItemsSource.Cast<Address>().Count() == 1));
            Assert.Equal(new[] { (int)added["Id"] }, Customer("0123456789")["addresses"].Select(a => (int)a["Id"]));

            Host.Run(() => Find<ListView>(list, "addressListView").NotifyRowTapped(0, null));
            Host.Answer(AppResources.Confirm);
            Toolbar(WaitForPage<EditAddressPage>(), AppResources.Delete);
            Assert.True(Host.WaitFor(() => Current == list && Find<Label>(list, "emptyLabel").IsVisible));
            Assert.Empty(Customer("0123456789")["addresses"]);
        }

        [Theory]
        [InlineData(0, "PleaseEnter FullName")]
        [InlineData(1, "PleaseEnter MobilePhone")]
        [InlineData(2, "InvalidPhone")]
        [InlineData(3, "PleaseEnter Email")]
        [InlineData(4, "Email Invalid")]
        [InlineData(5, "PleaseEnter Address 1")]
        [InlineData(6, "PleaseEnter Postcode")]
        [InlineData(7, "PleaseEnter City")]
        [InlineData(8, "PleaseSelect State")]
        public void AddressChecksRunInOrder(int filled, string expected)
        {
            var list = OpenAddresses();
            TapOn(Find<Label>(list, "addAddressLabel"));
            var page = FillAddress(WaitForPage<EditAddressPage>(), filled - 1);

            Toolbar(page, AppResources.Save);

            WaitForAlert(string.Join(" ", expected.Split(' ').Select(R)));
            Assert.Single(Customer("0123456789")["addresses"]);
        }
    }
}
