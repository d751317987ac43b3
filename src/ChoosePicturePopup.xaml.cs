/*
 * Handles the three choices of a picture popup: take a picture, choose one from the gallery, or
 * delete it. Each tap handler claims a shared busy flag under a lock, so taps made while an action
 * is still being awaited are ignored. It then passes the matching action text to
 * SetPictureByAction on the current page of the main NavigationPage. Finally it closes the topmost
 * popup and clears the flag.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Solritra
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChoosePicturePopup : PopupPage
	{
		private readonly object _lockObject = new object();
		/// <summary>
		/// Checked and set together inside the lock, so only one of two quick taps gets past the
		/// check.
		/// </summary>
		bool isRunning;
		public ChoosePicturePopup()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Shows the delete option, which only a SellPage acts on.
		/// </summary>
		public void DisplayDeleteButton()
        {
			deleteLayout.IsVisible = true;
        }

		async void TakePicture_Tapped(object sender, System.EventArgs e)
		{
			lock (_lockObject)
			{
				if (isRunning)
					return;

				isRunning = true;
			}

			// The cast requires MainPage to be a NavigationPage; on any page other than SellPage
			// or DiagnosticPage, nothing is set, but the popup still closes.
			var currentPage = ((NavigationPage)Application.Current.MainPage).CurrentPage;
			if (currentPage.GetType() == typeof(SellPage))
			{
				await ((SellPage)currentPage).SetPictureByAction(Translation.AppResources.TakePicture);
			}
			else if (currentPage.GetType() == typeof(DiagnosticPage))
			{
				await ((DiagnosticPage)currentPage).SetPictureByAction(Translation.AppResources.TakePicture);
			}

			// Pops only when a popup is on the stack, so nothing is popped if the stack is empty.
			if (PopupNavigation.Instance.PopupStack.Count > 0)
			{
				await PopupNavigation.Instance.PopAsync();
			}

			isRunning = false;
		}

		async void ChooseFromGallery_Tapped(object sender, System.EventArgs e)
		{
			lock (_lockObject)
			{
				if (isRunning)
					return;

				isRunning = true;
			}

			var currentPage = ((NavigationPage)Application.Current.MainPage).CurrentPage;
			if (currentPage.GetType() == typeof(SellPage))
			{
				await ((SellPage)currentPage).SetPictureByAction(Translation.AppResources.ChooseFromGallery);
			}
			else if (currentPage.GetType() == typeof(DiagnosticPage))
			{
				await ((DiagnosticPage)currentPage).SetPictureByAction(Translation.AppResources.ChooseFromGallery);
			}

			if (PopupNavigation.Instance.PopupStack.Count > 0)
			{
				await PopupNavigation.Instance.PopAsync();
			}

			isRunning = false;
		}

		async void Delete_Tapped(object sender, EventArgs e)
		{
			lock (_lockObject)
			{
				if (isRunning)
					return;

				isRunning = true;
			}

			var currentPage = ((NavigationPage)Application.Current.MainPage).CurrentPage;
			// On a DiagnosticPage, delete only closes the popup.
			if (currentPage.GetType() == typeof(SellPage))
			{
				await ((SellPage)currentPage).SetPictureByAction(Translation.AppResources.DeletePicture);
			}

			if (PopupNavigation.Instance.PopupStack.Count > 0)
			{
				await PopupNavigation.Instance.PopAsync();
			}

			isRunning = false;
		}
	}
}
