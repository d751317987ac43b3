/*
 * Loads the current customer's shipping rates when the page is created and lists them. Tapping a
 * rate hands it back to the page beneath and closes this one. Any warning in the response is
 * raised as an exception, so it reaches the same handler as request failures.
 */
using Acr.UserDialogs;
using Solritra.Common;
using Solritra.Model;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Solritra.Translation;


namespace Solritra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectShippingPage : BasePage
    {
        public SelectShippingPage()
        {
            InitializeComponent();
            Title = $"{AppResources.PleaseSelect} {AppResources.Shipping}";
            // A constructor cannot await, so the load is queued on the main thread and runs after
            // construction returns.
            Device.BeginInvokeOnMainThread(async () => await GetShippingMethods());
        }

        async System.Threading.Tasks.Task GetShippingMethods()
        {
            try
            {
                UserDialogs.Instance.ShowLoading();
                var result = await "https://b2b.storefront.example/api/"
                             .AppendPathSegment("orders")
                 .AppendPathSegment("shippingmethod")
                 .AppendPathSegment("rates")
                 .SetQueryParams(new
                 {
                     customerId = currentUser.id
                 }, Flurl.NullValueHandling.Remove)
                 .WithOAuthBearerToken(Config.AccessToken)
                 .GetStringAsync();

                var shippingMethodResult = JsonConvert.DeserializeObject<CheckoutShippingMethodModel>(result);
                if(shippingMethodResult.Warnings.Count > 0)
                {
                    // Each warning is followed by a newline, so two warnings give a two-line
                    // message.
                    string error = "";
                    foreach(string warning in shippingMethodResult.Warnings)
                    {
                        error += $"{warning}\n";
                    }
                    throw new Exception(error);
                }

                shippingMethodListView.ItemsSource = shippingMethodResult.ShippingMethods;
            }
            catch (Exception ex)
            {
                HandleException(ex, "Error");
            }
            finally
            {
                // Runs on success and failure alike, so the loading dialog is hidden either way.
                UserDialogs.Instance.HideLoading();
            }
        }

        void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The page beneath this one is second from the top, so the stack needs at least two
            // pages here.
            var previousPage = Navigation.NavigationStack[Navigation.NavigationStack.Count - 2];
            if (previousPage != null)
            {
                var shippingMethod = e.Item as CheckoutShippingMethodModel.ShippingMethodModel;
                // This is an exact type comparison, so a subclass of CheckoutPage would not
                // receive the method.
                if (previousPage.GetType() == typeof(CheckoutPage))
                {
                    ((CheckoutPage)previousPage).SetShippingMethod(shippingMethod);
                }

                Navigation.PopAsync();
            }
        }
    }
}
