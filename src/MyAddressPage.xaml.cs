/*
 * Shows the current user's saved addresses and hides the empty-state label when any exist. Tapping
 * an address either passes it to a checkout page directly beneath this one and goes back, or opens
 * it for editing; the add action opens the editor with a blank address.
 */
using System;

using Solritra.Common;
using Xamarin.Forms;

namespace Solritra
{
    public partial class MyAddressPage : BasePage
    {
        public MyAddressPage(string title = "")
        {
            InitializeComponent();

            // A null or empty title falls back to the Manage and Address resource strings joined
            // by a space.
            if (string.IsNullOrEmpty(title))
                title = Translation.AppResources.Manage + " " + Translation.AppResources.Address;

            Title = title;

            addAddressLabel.Text = Translation.AppResources.Add + " " + Translation.AppResources.Address;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so changes made on pushed editor pages show on return; it
            // is not awaited.
            InitData();
        }

        async System.Threading.Tasks.Task InitData()
        {
            try
            {
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading();

                // The label starts visible and is hidden only for a non-null list with at least
                // one address.
                emptyLabel.IsVisible = true;

                //not update, load current user address
                addressListView.ItemsSource = currentUser.addresses;
                if (currentUser.addresses != null && currentUser.addresses.Count > 0)
                {
                    emptyLabel.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, "Error");
            }
            finally
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
        }

        void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            // Reads the page beneath this one, which assumes the stack holds at least two pages.
            var secondLast = Navigation.NavigationStack[Navigation.NavigationStack.Count - 2];

            if (secondLast != null)
            {
                // Exact type comparison, so a subclass of CheckoutPage takes the edit branch
                // instead.
                if (secondLast.GetType() == typeof(CheckoutPage))
                {
                    ((CheckoutPage)secondLast).SetAddress((Address)e.Item);
                    Navigation.PopAsync();
                }
                else
                {
                    EditAddressPage page = new EditAddressPage(e.Item as Address);
                    Navigation.PushAsync(page);
                }
            }
        }

        void OnAdd(object sender, EventArgs e)
        {
            EditAddressPage page = new EditAddressPage(new Address());
            Navigation.PushAsync(page);
        }
    }
}
