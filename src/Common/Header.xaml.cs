/*
 * A top tab bar that swaps the app's root page or opens web content in a modal view. Buy and Sell
 * replace Application.Current.MainPage with a new styled NavigationPage. News and Forum push a
 * WebviewPage only when no modal is already open. Forum builds its URL from a hashed token and the
 * current user's details. SetSelectedTab highlights the button that matches the given page's exact
 * type.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Xamarin.Forms;
using Microsoft.Azure.Mobile.Analytics;
using Acr.UserDialogs;
using System.Security.Cryptography;
using Solritra.Translation;

namespace Solritra.Common
{
	public partial class Header : Grid
	{
		private const string WebUrl = "https://b2b.landmarket.example";
		private const string ForumSecret = "FORUM_SECRET_PLACEHOLDER";
		private const string ForumPassword = "FORUM_PASSWORD_PLACEHOLDER";

		public Header()
		{
			InitializeComponent();
		}

		public void OnBuy(object sender, EventArgs e)
		{
			Analytics.TrackEvent("Top Tab Clicked", new Dictionary<string, string> {
				{ "Tab", "Buy" },
			});
			var bodyPage = new NavigationPage(new BuyPage()) { Style = (Style)Application.Current.Resources["NaviBarStyle"] };
			Application.Current.MainPage = bodyPage;
		}

		void OnSell(object sender, EventArgs e)
		{
			// The cast assumes MainPage is a NavigationPage, and throws otherwise. Tapping Sell
			// while SellPage is on top does nothing, whereas Buy always rebuilds its page.
			var navPage = (NavigationPage)Application.Current.MainPage;
			if (navPage.CurrentPage.GetType() != typeof(SellPage))
			{
				Analytics.TrackEvent("Top Tab Clicked", new Dictionary<string, string> {
					{ "Tab", "Sell" },
				});
				var bodyPage = new NavigationPage(new SellPage()) { Style = (Style)Application.Current.Resources["NaviBarStyle"] };
				Application.Current.MainPage = bodyPage;

			}
		}

		void OnNews(object sender, EventArgs e)
		{
			Analytics.TrackEvent("Top Tab Clicked", new Dictionary<string, string> {
				{ "Tab", "News" },
			});

			var solritraBlog = $"{WebUrl}/blog";

			var webView = new WebviewPage(solritraBlog, AppResources.News, true, true);
			// The empty-stack check stops repeated taps from stacking a second modal web view.
			if (Navigation.ModalStack.Count == 0)
			{
				Navigation.PushModalAsync(webView, false);
			}
		}

		async void OnForum(object sender, EventArgs e)
		{
			try
			{
				// The token is the MD5 of the two constants joined together, sent as lowercase
				// hex.
				var textTohash = $"{ForumSecret}{ForumPassword}";
				byte[] data;

				using (var md5 = MD5.Create())
				{
					data = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(textTohash));
					var sBuilder = new System.Text.StringBuilder();
					// Each digest byte becomes two hex digits, so the 16-byte hash yields a
					// 32-character token; for example, byte 0x0A appends "0a".
					for (var i = 0; i < data.Length; i++)
					{
						sBuilder.Append(data[i].ToString("x2"));
					}
					textTohash = sBuilder.ToString();
				}

				// Any failure from here on, such as an unset currentUser, is caught below and
				// shown as an alert with the exception message.
				var customer = BasePage.currentUser;
				var forumUrl = $"{WebUrl}/sso/board.php?app_uid={customer.id}&app_username={WebUtility.UrlEncode(Config.Username)}&app_email={WebUtility.UrlEncode(customer.email)}&token={textTohash}&app_name={WebUtility.UrlEncode(customer.first_name)}";

				var webView = new WebviewPage(forumUrl, AppResources.Forum, true, true);
				if (Navigation.ModalStack.Count == 0)
				{
					await Navigation.PushModalAsync(webView, false);
				}
			}
			catch (Exception ex)
			{
				await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
			}
		}

		public void SetSelectedTab(Page currentPage)
		{
			buyButton.BackgroundColor = Color.Black;
			sellButton.BackgroundColor = Color.Black;
			newsButton.BackgroundColor = Color.Black;

			// Types are compared exactly, so subclasses leave every button black; any WebviewPage,
			// including the forum one, highlights the news button.
			if (currentPage.GetType() == typeof(BuyPage))
			{
				buyButton.BackgroundColor = Color.Green;
			}
			else if (currentPage.GetType() == typeof(SellPage))
			{
				sellButton.BackgroundColor = Color.Green;
			}
			else if (currentPage.GetType() == typeof(WebviewPage))
			{
				newsButton.BackgroundColor = Color.Green;
			}

		}
	}
}
