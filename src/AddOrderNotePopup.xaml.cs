/*
 * Collects a free-text order note in a popup, shows an alert and stops if the editor is empty, and
 * otherwise turns newlines into <br> before passing the note to OrderDetailsPage's Continue. The
 * note is only delivered when that page is the current page of the app's root NavigationPage.
 */
using Rg.Plugins.Popup.Pages;
using System;
using Solritra.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Solritra
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddOrderNotePopup : PopupPage
	{
		public AddOrderNotePopup()
		{
			InitializeComponent();
		}

		void OnContinue(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(noteEditor.Text)) {
				DisplayAlert("", Translation.AppResources.PleaseEnter + " " + Translation.AppResources.OrderNote, "OK");
				return;
			}

			OrderNote orderNote = new OrderNote();
			// Each line break becomes an HTML break, so "Leave at door\nRing bell" is stored as
			// "Leave at door<br>Ring bell".
			orderNote.Note = noteEditor.Text.Replace("\n", "<br>");

			var mainpage = (NavigationPage)Xamarin.Forms.Application.Current.MainPage;
			// The exact type must match, so a subclass of OrderDetailsPage is not handed the note,
			// and otherwise the handler does nothing.
			if (mainpage.CurrentPage.GetType() == typeof(OrderDetailsPage))
			{
				((OrderDetailsPage)mainpage.CurrentPage).Continue(orderNote);
			}
		}
	}
}
