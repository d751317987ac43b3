/*
 * Drives the app through a test host from startup. A fresh start shows the language picker, and a
 * tap stores the choice in Config and opens the market. A start with a stored language skips the
 * picker and sets the resource and UI cultures. Update tests edit State.Data and then watch the
 * host's dialogs and opened URIs.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FormsPlugin.Iconize;
using Newtonsoft.Json.Linq;
using PhoneHost;
using Solritra;
using Solritra.Common;
using Solritra.Translation;
using Xamarin.Forms;
using Xunit;

namespace Tests
{
    public class StartTests : AppTest
    {
        [Theory]
        [InlineData("English", "en", 1)]
        [InlineData("Bahasa Melayu", "ms", 3)]
        [InlineData("中文", "zh-Hans", 2)]
        public void FreshInstallChoosesLanguageThenOpensMarket(string button, string language, int languageId)
        {
            Start();
            var page = WaitForPage<ChooseLanguagePage>();

            Tap(page, button);

            WaitForPage<BuyPage>();
            Assert.IsType<IconNavigationPage>(Host.MainPage);
            Assert.Equal(language, Config.Language);
            Assert.Equal(languageId, Config.LanguageID);
            Assert.True(Config.HasChosenLanguage);
        }

        /// <summary>The texts of the market's tabs, and the group title its code sets.</summary>
        static string[] MarketTexts(BuyPage buy)
        {
            // Waits until the category list is bound, because the group title is read from its
            // first entry.
            Assert.True(Host.WaitFor(() => Find<ListView>(buy, "mallCategoryListView").ItemsSource != null));
            // Reads controls on the UI thread through Host.Run and returns five strings: the four
            // footer button texts in tab order, then the first category's MainCategoryName.
            return Host.Run(() => new[] { "marketButton", "kbButton", "clinicButton", "profileButton" }
                .Select(b => buy.FindByName<Footer>("footer").FindByName<Button>(b).Text)
                .Append(((IEnumerable<CategoryList>)Find<ListView>(buy, "mallCategoryListView").ItemsSource).First().MainCategoryName).ToArray());
        }

        [Fact]
        public void ChosenLanguageTranslatesTheScreensThatFollow()
        {
            Start();
            Tap(WaitForPage<ChooseLanguagePage>(), "Bahasa Melayu");
            var buy = WaitForPage<BuyPage>();
            Assert.Equal(new[] { "Pasaran", "Pangkalan Pengetahuan", "Klinik", "Profil", "Kategori" }, MarketTexts(buy));

            var profile = ShowTab<ProfilePage>("profileButton");
            Assert.Equal("Log Masuk", Host.Run(() => Find<Button>(profile, "loginButton").Text));
            // Returning to the picker from the profile page must retranslate the market that is
            // already open.
            Tap(profile, "Bahasa");
            Tap(WaitForPage<ChooseLanguagePage>(), "中文");

            Assert.Equal(new[] { "市场", "知识库", "诊所", "个人资料", "类别" }, MarketTexts(WaitForPage<BuyPage>()));
            Assert.Equal(("zh-Hans", 2), (Config.Language, Config.LanguageID));
        }

        [Fact]
        public void ChosenLanguageOpensMarketInThatCulture()
        {
            // With a stored language, startup goes straight to the market.
            Start("ms", 3);

            WaitForPage<BuyPage>();
            Assert.Equal("ms", AppResources.Culture.Name);
            Assert.Equal("ms", Host.Run(() => CultureInfo.CurrentUICulture.Name));
        }

        [Fact]
        public void UpdateCheckOpensStoreOnlyForAnotherVersion()
        {
            // Setting a version other than the installed one should trigger the alert and open the
            // store URL.
            State.Data["app_versions"]["Android"]["version"] = "9.9.9";
            Start("en");

            WaitForAlert(AppResources.NewVersionAvailable);
            Assert.True(Host.WaitFor(() => Host.OpenedUris.Any()));
            Assert.Equal((string)State.Data["app_versions"]["Android"]["storeUrl"], Host.OpenedUris.Single().OriginalString);
        }

        [Fact]
        public void UpdateCheckIsSilentForTheSameVersion()
        {
            Start("en");

            WaitForPage<BuyPage>();
            // The test requires WaitFor to return false, meaning no dialog or URI appeared within
            // two seconds.
            Assert.False(Host.WaitFor(() => Host.Dialogs.Any() || Host.OpenedUris.Any(), System.TimeSpan.FromSeconds(2)));
        }
    }
}
