/*
 * Shows one order's details and offers a single bottom action that depends on the order's payment
 * status. A paid order opens a popup for adding a note, and any other order is sent to the server
 * as a reorder. The constructor formats each order item for display and binds the order to the
 * page. The order is kept in a field that the button handler, the note posting and the reorder all
 * read. Both server calls show a loading dialog, and their finally blocks always hide it.
 */
using Newtonsoft.Json;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Flurl;
using Flurl.Http;
using Solritra.Common;
using Solritra.Model;
using Solritra.Translation;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;

namespace Solritra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderDetailsPage : BasePage
    {
        const string ApiHost = "https://b2b.store.example";

        Order order;
        public OrderDetailsPage(Order order)
        {
            InitializeComponent();
            Title = $"{AppResources.Order} {AppResources.Details}";

            address1Label.Text = $"{AppResources.Address} 1";
            address2Label.Text = $"{AppResources.Address} 2";
            // The same "Paid" test chooses the icon, the label and, in OnBottomButton, the action,
            // so changing one of them means changing all three.
            bottomButtonIcon.Text = order.PaymentStatus == "Paid" ? "fa-pencil" : "fa-shopping-cart";
            bottomButtonLabel.Text = order.PaymentStatus == "Paid" ? $"{AppResources.Add} {AppResources.OrderNote}" : AppResources.OrderAgain;
           
            foreach (var item in order.OrderItems)
            {

                // The first image becomes Image only when the list has at least one entry;
                // otherwise Image keeps its current value.
                if (item.Product.images != null && item.Product.images.Count>0)
                    item.Product.Image = item.Product.images[0];

                item.QuantityFormatted = string.Format("x {0}", item.Quantity);
                // Formats with two decimals, so a PriceInclTax of 12.5 shows as "RM12.50".
                item.SubTotalFormatted = string.Format("RM{0:0.00}", item.PriceInclTax);
                item.AttributeDescription = item.AttributeDescription.Replace("<br />", " ");

            }
            this.order = order;
            this.BindingContext = order;
            orderItemListView.ItemsSource = order.OrderItems;
            // Each row gets 128 units of height, so three items request 384, and the list is sized
            // to show every row at once.
            orderItemListView.HeightRequest = (order.OrderItems.Count * (32+32+32+32));
           

            
        }

        async void OnBottomButton(object sender, System.EventArgs e)
        {
            if (order.PaymentStatus == "Paid")
            {
                var page = new AddOrderNotePopup();
                await Navigation.PushPopupAsync(page);
            }
            else
            {
                await ReOrder();
            }


        }

        public async Task Continue(OrderNote note)
        {
            
            var result = await AddOrderNote(note);
            // On false the popup and this page stay open, and any error reporting happens through
            // HandleException inside AddOrderNote.
            if (result == true)
            {
                // Closes the note popup first, then pops this details page, and only then shows
                // the confirmation alert.
                await PopupNavigation.Instance.PopAsync(true);
                await this.Navigation.PopAsync();
                await DisplayAlert("", AppResources.OrderNoteAdded, "OK");
            }
            return;
        }

        async Task<bool> AddOrderNote(OrderNote orderNote)
        {
            var success = false;
            try
            {
                UserDialogs.Instance.ShowLoading();

                // Every value is HTML-encoded before it goes into the table markup, so user text
                // cannot break the note's HTML.
                // The popup's "<br>" line breaks are kept as markup.
                string note= "<table><tr><td>Order</td><td>:</td><td>" + System.Net.WebUtility.HtmlEncode(order.CustomOrderNumber) + "</td></tr>";
                note += "<tr><td>Name</td><td>:</td><td>" + System.Net.WebUtility.HtmlEncode(currentUser.first_name + " " + currentUser.last_name) + "</td></tr>";
                note += "<tr><td>Phone</td><td>:</td><td>" + System.Net.WebUtility.HtmlEncode(currentUser.username) + "</td></tr>";
                note += "<tr><td>Note</td><td>:</td><td>" + System.Net.WebUtility.HtmlEncode(orderNote.Note).Replace("&lt;br&gt;", "<br>") + "</td></tr>";
                note += "</table>";

                // int.Parse throws on a non-numeric Id; because it runs inside the try, nothing is
                // posted and the method returns false.
                orderNote.OrderId = int.Parse(order.Id);
                // Replaces the user's raw text with the table markup, so the server receives the
                // formatted HTML rather than the plain note.
                orderNote.Note = note;
                orderNote.NotifyAdmin = true;

                var result = await $"{ApiHost}/api/"
                 .AppendPathSegment("orders", false)
                 .AppendPathSegment("notes", false)
                 .WithOAuthBearerToken(Config.AccessToken)
                 .PostJsonAsync(orderNote)
                 .ReceiveString();

                // Parsing the response as an OrderNote means a body that is not valid JSON for
                // that type throws, which keeps success false even though the post went through.
                JsonConvert.DeserializeObject<OrderNote>(result);
                success = true;

            }
            catch (System.Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
            return success;
        }

        async Task ReOrder()
        {
            try
            {
                UserDialogs.Instance.ShowLoading();

                // Sets the customer on the shared order field itself, so the change stays on that
                // object after this call.
                order.CustomerId = System.Convert.ToInt32(currentUser.id);

                await $"{ApiHost}/api/"
                                 .AppendPathSegment("orders", false)
                                .AppendPathSegment("reorder", false)
                                .WithOAuthBearerToken(Config.AccessToken)
                                .PostJsonAsync(order)
                                .ReceiveString();

                // Opens the cart only after the reorder call returns without an exception.
                await this.Navigation.PushAsync(new ShoppingCartPage());


            }
            catch (System.Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }
    }
}
