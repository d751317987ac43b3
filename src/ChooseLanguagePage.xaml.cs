/*
 * Lets the user pick Malay, English or Simplified Chinese: each handler stores a culture name and
 * numeric ID in Config, then GoToNextPage marks the choice made, applies that culture to resources
 * and the platform locale, swaps in BuyPage as the root page and logs the choice to analytics.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Solritra.Translation;
using Xamarin.Forms;
using Microsoft.Azure.Mobile.Analytics;

using FormsPlugin.Iconize;

namespace Solritra
{
    public partial class ChooseLanguagePage : ContentPage
    {
        public ChooseLanguagePage()
        {
            InitializeComponent();
        }

        void OnMalay(object sender, EventArgs e)
        {
            Config.Language = "ms";
            Config.LanguageID = 3;
            GoToNextPage();
        }
        void OnEnglish(object sender, EventArgs e)
        {
            Config.Language = "en";
            Config.LanguageID = 1;
            GoToNextPage();
        }
        void OnChinese(object sender, EventArgs e)
        {
            Config.Language = "zh-Hans";
            Config.LanguageID = 2;
            GoToNextPage();
        }

		private void GoToNextPage()
		{
			Config.HasChosenLanguage = true;

			// Config.Language must hold a culture name that CultureInfo accepts, which each
			// handler sets just before this call.
			CultureInfo ci = new CultureInfo(Config.Language);
			AppResources.Culture = ci;
			DependencyService.Get<ILocalize>().SetLocale(ci);
			// Built once the culture is set, so its texts are in the chosen language.
			var navPage = new IconNavigationPage(new BuyPage());
			navPage.Style = (Style)Application.Current.Resources["NaviBarStyle"];
			// Setting MainPage replaces the whole page stack, so this page cannot be navigated
			// back to.
			Application.Current.MainPage = navPage;

			var eventString = "Language Selected";
			var props = new Dictionary<string, string>();
			props.Add("Language", Config.Language);

			Analytics.TrackEvent(eventString, props);
		}
    }
}
