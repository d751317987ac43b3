/*
 * Lists the signed-in customer's orders filtered by one of three status tabs, fetching them from
 * the shop API each time the page appears or a tab is tapped. Tab handlers update the static
 * selected status, recolour the tabs, then reload, so the highlight always matches the filter used
 * for the request. GetOrders shows a loading dialog, downloads and parses the orders, fills in
 * display-only fields on each one and binds the result to the list. Tapping an order opens its
 * details page.
 */
using Acr.UserDialogs;
using FFImageLoading.Forms;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Solritra.Common;
using Solritra.Model;
using Solritra.Translation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Solritra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyOrderPage : BasePage
    {

        /// <summary>
        /// Static, so it is shared by every instance of this page and a newly created page reopens
        /// on the last tab chosen.
        /// </summary>
        private static OrderStatus SelectedStatus = OrderStatus.Pending;
        private ObservableCollection<Order> orders = new ObservableCollection<Order>();

        public MyOrderPage()
        {
            InitializeComponent();

            tabLabel1.Text = AppResources.PendingPayment;
            tabLabel2.Text = AppResources.Processing;
            tabLabel3.Text = AppResources.Completed;          

            // Runs after the labels are set so the initial highlight reflects the remembered
            // status.
            SetSelectedTab();

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            GetOrders();
        }

        async Task GetOrders()
        {
            try
            {
                UserDialogs.Instance.ShowLoading();
                var json = await "https://b2b.shop.example/api/".AppendPathSegment("orders")
                    .SetQueryParams(new
                    {
                        order_fields = order_fields,
                        os = SelectedStatus,
                        customer_id = BasePage.currentUser.id
                    })
                    .WithOAuthBearerToken(Config.AccessToken)
                    .GetStringAsync();

                var response = JsonConvert.DeserializeObject<JObject>(json);
                // Replaces the collection with a new one taken from the "orders" array of the
                // response, which is why ItemsSource is reassigned below.
                orders = JsonConvert.DeserializeObject<ObservableCollection<Order>>(response["orders"].ToString());

                foreach (var order in orders)
                {
                    //Order Number
                    order.OrderNumber = string.Format("{0} #{1}", AppResources.Order, order.CustomOrderNumber);

                    //Order Date
                    order.OrderDate = string.Format("{0}", TimeZone.CurrentTimeZone.ToLocalTime(order.CreatedOnUtc.Value));
                    // With an OrderTotal of 12.5 this gives "RM12.50".
                    order.OrderTotalFormatted = string.Format("RM{0:0.00}", order.OrderTotal);

                    string status = GetCombinedOrderStatus(order);

                    // Only Pending and Complete get their own colours; any other status string,
                    // Processing included, falls through to red.
                    if (status == OrderStatus.Pending.ToString())
                    {
                        order.OrderStatusColor = Color.OrangeRed;
                    }
                    else if (status == OrderStatus.Complete.ToString())
                    {
                        order.OrderStatusColor = Color.Green;
                    }
                    else
                    {
                        order.OrderStatusColor = Color.Red;
                    }

                }

                orderListView.ItemsSource = orders;

                // Hidden first so a label shown for an earlier empty tab disappears once orders
                // exist; after a failed request it keeps its previous state.
                emptyLabel.IsVisible = false;
                if (orders.Count == 0)
                {
                    emptyLabel.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, "Error");
            }
            finally
            {
                // Runs on success and failure alike, so the loading dialog never stays on screen.
                UserDialogs.Instance.HideLoading();
            }
        }

        void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            Order order = e.Item as Order;
            OrderDetailsPage orderDetailPage = new OrderDetailsPage(order);
            this.Navigation.PushAsync(orderDetailPage);

            // Clears the selection left by the tap, so the row stops looking selected when the
            // user returns to the list.
            orderListView.SelectedItem = null;
        }

        //Tabs
        private async void OnTab1(object sender, EventArgs e)
        {
            SelectedStatus = OrderStatus.Pending;
            SetSelectedTab();
            await GetOrders();
        }
        private async void OnTab2(object sender, EventArgs e)
        {
            SelectedStatus = OrderStatus.Processing;
            SetSelectedTab();
            await GetOrders();
        }
        private async void OnTab3(object sender, EventArgs e)
        {
            SelectedStatus = OrderStatus.Complete;
            SetSelectedTab();
            await GetOrders();
        }

        /// <summary>
        /// Resets all three tabs to black, then paints only the tab matching SelectedStatus in the
        /// app's PrimaryColor resource.
        /// </summary>
        private void SetSelectedTab()
        {
            tabImage1.TextColor = Color.Black;
            tabImage2.TextColor = Color.Black;
            tabImage3.TextColor = Color.Black;
            tabLabel1.TextColor = Color.Black;
            tabLabel2.TextColor = Color.Black;
            tabLabel3.TextColor = Color.Black;

            Color color = (Color)Application.Current.Resources["PrimaryColor"];

            if (SelectedStatus == OrderStatus.Pending)
            {
                tabImage1.TextColor = color;
                tabLabel1.TextColor = color;
            }
            else if (SelectedStatus == OrderStatus.Processing)
            {
                tabImage2.TextColor = color;
                tabLabel2.TextColor = color;
            }
            else if (SelectedStatus == OrderStatus.Complete)
            {
                tabImage3.TextColor = color;
                tabLabel3.TextColor = color;
            }
        }


    }
}
