/*
 * Shows a fixed list of banks, each an item whose Name is the display text and whose Description
 * is a bank code. Tapping one hands that item to the page directly beneath this one on the
 * navigation stack if it is a CheckoutPage, then pops back to it.
 */
using System;
using System.Collections.Generic;
using Solritra.Common;
using Solritra.Translation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Solritra
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SelectBankPage : BasePage
	{
		public SelectBankPage()
		{
			InitializeComponent();

			Title = AppResources.PleaseSelect + " " + AppResources.Bank;

			List<SelectListItem> bankList = new List<SelectListItem>();
			// The three test banks are added at the top only when this URL literal contains
			// "staging", so as written the list starts with Affin Bank.
			if ("https://b2b.market.example".Contains("staging"))
			{
				bankList.Add(new SelectListItem() { Name = "SBI Bank A", Description = "TEST0021" });
				bankList.Add(new SelectListItem() { Name = "SBI Bank B", Description = "TEST0022" });
				bankList.Add(new SelectListItem() { Name = "SBI Bank C", Description = "TEST0023" });
			}
			// List order here is display order, and the Description value is what the receiving
			// page gets along with the name.
			bankList.Add(new SelectListItem() { Name = "Affin Bank", Description = "ABB0233" });
			bankList.Add(new SelectListItem() { Name = "Alliance Bank", Description = "ABMB0212" });
			bankList.Add(new SelectListItem() { Name = "AmBank", Description = "AMBB0209" });
			bankList.Add(new SelectListItem() { Name = "Bank Islam", Description = "BIMB0340" });
			bankList.Add(new SelectListItem() { Name = "Bank Rakyat", Description = "BKRM0602" });
			bankList.Add(new SelectListItem() { Name = "Bank Muamalat", Description = "BMMB0341" });
			bankList.Add(new SelectListItem() { Name = "BSN", Description = "BSN0601" });
			bankList.Add(new SelectListItem() { Name = "CIMB Clicks", Description = "BCBB0235" });
			bankList.Add(new SelectListItem() { Name = "Hong Leong Bank", Description = "HLB0224" });
			bankList.Add(new SelectListItem() { Name = "HSBC Bank", Description = "HSBC0223" });
			bankList.Add(new SelectListItem() { Name = "KFH", Description = "KFH0346" });
			bankList.Add(new SelectListItem() { Name = "Maybank2U", Description = "MB2U0227" });
			bankList.Add(new SelectListItem() { Name = "Maybank2E", Description = "MBB0228" });
			bankList.Add(new SelectListItem() { Name = "OCBC Bank", Description = "OCBC0229" });
			bankList.Add(new SelectListItem() { Name = "Public Bank", Description = "PBB0233" });
			bankList.Add(new SelectListItem() { Name = "RHB Bank", Description = "RHB0218" });
			bankList.Add(new SelectListItem() { Name = "Standard Chartered", Description = "SCB0216" });
			bankList.Add(new SelectListItem() { Name = "UOB Bank", Description = "UOB0226" });
			bankListView.ItemsSource = bankList;
		}

		void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
		{
			// Count - 2 is the page below this one: with a stack of [Home, CheckoutPage,
			// SelectBankPage], Count is 3 and index 1 gives CheckoutPage. This needs the page to
			// have been pushed on top of another.
			Page parentPage = Navigation.NavigationStack[Navigation.NavigationStack.Count - 2];
			if (parentPage != null)
			{
				// Only an exact CheckoutPage receives the tapped item, and any other parent still
				// gets the pop below.
				if (parentPage.GetType() == typeof(CheckoutPage))
				{
					((CheckoutPage)parentPage).SetBank((SelectListItem)e.Item);
				}
				Navigation.PopAsync();
			}
		}
	}
}
