/*
 * Fetches one order by id from the server when the page is created, formats its date, total and
 * payment status for display, and binds it as the page's data context. The constructor queues the
 * fetch on the main thread. While the request runs a loading dialog is shown, and the finally
 * block hides it on success, on failure and when no order is found. An empty result alerts the
 * user and returns to the root page. The stored order is later handed to the details page.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Solritra.Common;
using Solritra.Model;
using Solritra.Translation;
using Xamarin.Forms;

namespace Solritra
{
    
    public partial class ReceiptPage : BasePage
    {
        /// <summary>
        /// Stays null until GetOrders finds an order, so OnDetails passes null if tapped before
        /// loading ends.
        /// </summary>
        Order order;
        public ReceiptPage(string orderId)
        {
            InitializeComponent();

            // A constructor cannot await, so the load is queued here and its errors are handled
            // inside GetOrders.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await GetOrders(orderId);
            });
        }

        private async Task GetOrders(string orderId)
        {
            try
            {
                string json;
                #region Request Msg to the server
                {
                    UserDialogs.Instance.ShowLoading();

                    // Requests orders/{orderId}, authorised with the bearer token from
                    // Config.AccessToken.
                    var flurl = "https://api.marketplace.example/api/"
                        .AppendPathSegment("orders")
                        .AppendPathSegment(orderId)
                        .SetQueryParams(new { order_fields })
                        .WithOAuthBearerToken(Config.AccessToken);

                    json = await flurl.GetStringAsync();
                }
                #endregion

                #region decode the json request
                var jsonResponse = JsonConvert.DeserializeObject<JObject>(json);

                // If the "orders" key is absent the indexer yields null, ToString throws, and the
                // catch handles it.
                var orders = JsonConvert.DeserializeObject<System.Collections.Generic.List<Model.Order>>(jsonResponse["orders"].ToString());

                order = orders.FirstOrDefault();

                if (order != null)
                {
                    order.OrderDate = string.Format("{0}", TimeZone.CurrentTimeZone.ToLocalTime(order.CreatedOnUtc.Value));
                    // A total of 12.5 becomes "RM12.50".
                    order.OrderTotalFormatted = string.Format("RM{0:0.00}", order.OrderTotal);
                    var result = order.AuthorizationTransactionResult;
                    // Zero-total orders count as successful whatever the transaction result text
                    // says, or when there is none.
                    if ((result != null && result.Contains("Success")) || order.OrderTotal == 0)
                    {
                        order.PaymentStatus = AppResources.Successful;
                        order.OrderStatusColor = Color.Green;
                    }
                    else
                    {
                        // The reason goes on a second line and is blank when there is no
                        // transaction result.
                        order.PaymentStatus = $"{AppResources.Failed}\r\n{AppResources.Reason}: {order.AuthorizationTransactionResult}";
                        order.OrderStatusColor = Color.Red;
                    }

                    BindingContext = order;
                }
                else
                {
                    await DisplayAlert("", AppResources.NoOrdersFound, "OK");
                    await Navigation.PopToRootAsync();
                }
                
                #endregion
            }
            catch (Exception ex)
            {
                HandleException(ex, "Error");
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        void OnClose(object sender, EventArgs e)
        {
            Navigation.PopToRootAsync();
        }

        void OnDetails(object sender, EventArgs e)
        {
            Navigation.PushAsync(new OrderDetailsPage(order));
        }
    }
}
