using System.Globalization;
using System.Linq;
using FormsPlugin.Iconize;
using Newtonsoft.Json.Linq;
using PhoneHost;
using Solritra;
using Solritra.Translation;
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

        [Fact]
        public void ChosenLanguageOpensMarketInThatCulture()
        {
            Start("ms", 3);

            WaitForPage<BuyPage>();
            Assert.Equal("ms", AppResources.Culture.Name);
            Assert.Equal("ms", Host.Run(() => CultureInfo.CurrentUICulture.Name));
        }

        [Fact]
        public void UpdateCheckOpensStoreOnlyForAnotherVersion()
        {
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
            Assert.False(Host.WaitFor(() => Host.Dialogs.Any() || Host.OpenedUris.Any(), System.TimeSpan.FromSeconds(2)));
        }
    }
}
