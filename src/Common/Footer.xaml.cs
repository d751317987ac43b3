using System;
using FormsPlugin.Iconize;
using Xamarin.Forms;

namespace Solritra.Common
{
	/// <summary>
	/// The bottom tab bar: a tap makes that tab's root page the app's main page.
	/// </summary>
	public partial class Footer : Grid
	{
		public static Config.Tabs SelectedTab { get; set; }

		public Footer()
		{
			InitializeComponent();

			marketButton.BackgroundColor = SelectedTab == Config.Tabs.Market ? Color.Green : Color.Black;
			kbButton.BackgroundColor = SelectedTab == Config.Tabs.KB ? Color.Green : Color.Black;
			clinicButton.BackgroundColor = SelectedTab == Config.Tabs.Clinic ? Color.Green : Color.Black;
			profileButton.BackgroundColor = SelectedTab == Config.Tabs.Profile ? Color.Green : Color.Black;
		}

		void OnMarket(object sender, EventArgs e) => ShowTab(Config.Tabs.Market);

		void OnKB(object sender, EventArgs e) => ShowTab(Config.Tabs.KB);

		void OnClinic(object sender, EventArgs e) => ShowTab(Config.Tabs.Clinic);

		void OnProfile(object sender, EventArgs e) => ShowTab(Config.Tabs.Profile);

		/// <summary>
		/// Sets SelectedTab before the root is built, so the root page reads its own tab.
		/// </summary>
		public static void ShowTab(Config.Tabs tab)
		{
			SelectedTab = tab;
			Page root = tab == Config.Tabs.Market ? new BuyPage() : tab == Config.Tabs.KB ? new WikiSearchPage() : tab == Config.Tabs.Clinic ? (Page)new ClinicPage() : new ProfilePage();
			Application.Current.MainPage = new IconNavigationPage(root) { Style = (Style)Application.Current.Resources["NaviBarStyle"] };
		}
	}
}
