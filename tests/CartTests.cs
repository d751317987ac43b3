/*
 * End-to-end tests of the shop flow: cart, checkout, payment receipt, My orders, order notes and
 * ordering again. Each test first seeds the server's JSON store (State) with cart items, orders,
 * addresses or shipping methods, then drives the app's pages and checks the labels a user would
 * see and the data the server ends up holding. The helpers chain together: InCart and PlaceOrder
 * write to the server, OpenCart and OpenCheckout walk from the start page and wait until each page
 * has loaded, and Rows, Texts and TapRow read and tap list rows on the UI thread through Host.Run.
 * Work on UI elements goes through Host.Run or Host.WaitFor, and writes to State are done under a
 * lock.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Rg.Plugins.Popup.Services;
using Newtonsoft.Json.Linq;
using PhoneHost;
using Solritra;
using Solritra.Common;
using Solritra.Translation;
using Xamarin.Forms;
using Xunit;

namespace Tests
{
    public class CartTests : AppTest
    {
        /// <summary>Puts a product in the customer's cart on the server (as the product page does).</summary>
        void InCart(int productId, int quantity, string attributes = "[]")
        {
            // The store is locked while the item is added, as the other State writes here are, so
            // a concurrent reader never sees a half-built cart.
            lock (State)
            {
                // The item always belongs to customer 1 and is a ShoppingCart entry. The
                // attributes string is parsed by JArray.Parse, so the tests can pass relaxed JSON
                // such as "[{id: 1, value: '2'}]".
                State.A("cart_items").Add(new JObject
                {
                    ["id"] = State.NextId("cart_items"), ["customer_id"] = 1, ["product_id"] = productId, ["quantity"] = quantity,
                    ["product_attributes"] = JArray.Parse(attributes), ["shopping_cart_type"] = "ShoppingCart"
                });
            }
        }

        /// <summary>
        /// Deep clones are taken under the lock on the host thread, so the assertions work on a
        /// snapshot rather than on live JSON the server may still change.
        /// </summary>
        JArray ServerCart() => Host.Run(() => { lock (State) { return new JArray(State.All("cart_items").Select(i => i.DeepClone())); } });

        /// <summary>From the start, the cart badge on the market's top bar.</summary>
        ShoppingCartPage OpenCart()
        {
            // Logs in before the app starts, so the cart belongs to the seeded customer.
            LogIn();
            Start("en");
            var buy = WaitForPage<BuyPage>();
            // The market has loaded.
            Assert.True(Host.WaitFor(() => Find<ListView>(buy, "latestProductListView").ItemsSource != null));
            // The cart badge is a view named shoppingCart inside the custom navigation bar, so it
            // is looked up through the bar rather than the page.
            TapOn(Find<NavigationBarWithShoppingCart>(buy, "customNavigationBar").FindByName<View>("shoppingCart"));
            var page = WaitForPage<ShoppingCartPage>();
            // The page is treated as ready only once totalLabel has text, which means the cart has
            // come back from the server.
            Assert.True(Host.WaitFor(() => Find<Label>(page, "totalLabel").Text != null));
            return page;
        }

        /// <summary>
        /// Matches on the exact text and skips hidden labels, because the page keeps labels it has
        /// hidden. If no label matches, First throws and the test fails.
        /// </summary>
        static void TapLabel(Page page, string text) => TapOn(Host.Run(() => Descendants(page).OfType<Label>().First(l => l.Text == text && l.IsVisible)));

        /// <summary>
        /// Reads the cells the ListView has built from its template. It assumes every cell is a
        /// ViewCell and returns their root views in row order.
        /// </summary>
        static List<View> Rows(ListView list) => Host.Run(() => ((ITemplatedItemsView<Cell>)list).TemplatedItems.Cast<ViewCell>().Select(c => c.View).ToList());

        /// <summary>The texts a user sees in the row: labels whose views up to the row are all visible.</summary>
        static string Texts(View row) => Host.Run(() => string.Join("|", Descendants(row).OfType<Label>()
            .Where(l => !string.IsNullOrEmpty(l.Text) && Shown(l, row)).Select(l => l.Text)));

        /// <summary>
        /// Walks up through the parents until it reaches top. A hidden element on the way gives
        /// false, and so does a parent that is not a VisualElement, including the null above the
        /// root when top is not an ancestor.
        /// </summary>
        static bool Shown(Element e, Element top) => e == top || (e is VisualElement v && v.IsVisible && Shown(e.Parent, top));

        [Fact]
        public void CartShowsItemsWithAttributesPricesAndTotals()
        {
            // Product 1 with quantity 2 and attribute 1 set to value '2', plus product 2 with
            // quantity 5.
            InCart(1, 2, "[{id: 1, value: '2'}]");
            InCart(2, 5);
            var page = OpenCart();

            var rows = Rows(Find<ListView>(page, "cartListView"));
            Assert.Equal(2, rows.Count);
            // Row texts are joined by '|' in visual-tree order. The attribute line ends in a
            // newline, and the unit follows the quantity with no space.
            Assert.Equal("NPK 15-15-15 Compound 25 kg|Granule size: Coarse\n|RM45.00|RM40.50|x 2bag", Texts(rows[0]));
            // The row's UnderlineLabel is expected to be underlined, and there must be exactly one
            // in the row.
            Assert.True(Host.Run(() => Descendants(rows[0]).OfType<UnderlineLabel>().Single().IsUnderline));
            // The product image is a CachedImage whose source is a URI. Only the path's end is
            // checked, because the host part depends on the server's address.
            Assert.EndsWith("/images/101.png", Host.Run(() => ((UriImageSource)Descendants(rows[0]).OfType<FFImageLoading.Forms.CachedImage>().Single().Source).Uri.ToString()));
            Assert.Equal("NPK 12-12-17 Compound 25 kg|RM52.00|x 5bag", Texts(rows[1]));
            Assert.Equal("Total: RM345.00", Find<Label>(page, "totalLabel").Text);
            // The total quantity is the sum of the quantities: 2 + 5 = 7.
            Assert.Equal("Quantity: 7", Find<Label>(page, "totalQuantityLabel").Text);
        }

        /// <summary>
        /// Buttons are found by their icon text. Single fails unless exactly one button in the row
        /// carries it. SendClicked fires Clicked as a tap would.
        /// </summary>
        static void Press(View row, string icon) => Host.Run(() => Descendants(row).OfType<Button>().Single(b => b.Text == icon).SendClicked());

        [Fact]
        public void EditStepsAndPicksQuantitiesThenDoneSavesThem()
        {
            InCart(1, 2, "[{id: 1, value: '1'}]");
            InCart(2, 5);
            InCart(3, 3);
            var page = OpenCart();

            // Edit mode shows the steppers and pickers and hides the checkout grid, as the next
            // lines check.
            Toolbar(page, "Edit");
            var rows = Rows(Find<ListView>(page, "cartListView"));
            Assert.False(Find<Grid>(page, "checkoutGrid").IsVisible);
            // Two presses on fa-plus take row 0 from 2 to 4.
            Press(rows[0], "fa-plus");
            Press(rows[0], "fa-plus");
            var picker = Host.Run(() => Descendants(rows[1]).OfType<CustomPicker>().Single());
            // The picker starts at index 1 for the seeded quantity of 5. Moving it to index 2 is
            // expected to save 10.
            Assert.Equal(1, picker.SelectedIndex);
            Host.Run(() => picker.SelectedIndex = 2);
            // One press on fa-minus takes row 2 from 3 to 2, so the expected total is 4 + 10 + 2 =
            // 16.
            Press(rows[2], "fa-minus");
            // The quantities are saved only by Done. The test then waits for totalQuantityLabel to
            // update before reading the server cart.
            Toolbar(page, "Done");

            Assert.True(Host.WaitFor(() => Find<Label>(page, "totalQuantityLabel").Text == "Quantity: 16"));
            Assert.Equal(new[] { 4, 10, 2 }, ServerCart().Select(i => (int)i["quantity"]));
            // After saving, the only toolbar item reads Edit again.
            Assert.Equal("Edit", Host.Run(() => page.ToolbarItems.Single().Text));
            Assert.True(Find<Grid>(page, "checkoutGrid").IsVisible);
        }

        [Fact]
        public void DeleteRemovesTickedItemsAfterConfirmingAndNeedsATick()
        {
            InCart(1, 2, "[{id: 1, value: '1'}]");
            InCart(2, 5);
            var page = OpenCart();
            Toolbar(page, "Edit");

            // Tapping Delete with nothing ticked only raises the NoProductSelected alert.
            TapLabel(page, AppResources.Delete);
            WaitForAlert(AppResources.NoProductSelected);
            // Ticks the checkbox in the first row (product 1) on the UI thread.
            Host.Run(() => Descendants(Rows(Find<ListView>(page, "cartListView"))[0]).OfType<Checkbox>().Single().IsChecked = true);
            TapLabel(page, AppResources.Delete);

            // Only product 2's quantity of 5 remains once the deletion has gone through.
            Assert.True(Host.WaitFor(() => Find<Label>(page, "totalQuantityLabel").Text == "Quantity: 5"));
            // The last dialog recorded by the host is the confirmation asked before deleting.
            Assert.Equal("Confirm Delete?", Host.Dialogs.Last().Message);
            Assert.Equal(new[] { 2 }, ServerCart().Select(i => (int)i["product_id"]));
            Assert.Single(Rows(Find<ListView>(page, "cartListView")));
        }

        /// <summary>Taps the list's row that shows this text.</summary>
        static void TapRow(ListView list, string text) => Host.Run(() =>
        {
            // TextCells are matched by their exact Text. Any other cell is cast to ViewCell and
            // matched when its visible texts contain the given text. If nothing matches, FindIndex
            // gives -1.
            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems.ToList();
            list.NotifyRowTapped(cells.FindIndex(c => c is TextCell t ? t.Text == text : Texts(((ViewCell)c).View).Contains(text)), null);
        });

        /// <summary>From the cart's Checkout tile, with the first address filled in.</summary>
        CheckoutPage OpenCheckout()
        {
            // Opens the cart with OpenCart, so this also logs in and starts the app, and then taps
            // the Checkout tile.
            TapLabel(OpenCart(), AppResources.Checkout);
            var page = WaitForPage<CheckoutPage>();
            // The rates have loaded.
            Assert.True(Host.WaitFor(() => Find<Label>(page, "totalLabel").Text != null && !((Acr.UserDialogs.RecordedUserDialogs)Acr.UserDialogs.UserDialogs.Instance).IsLoading));
            return page;
        }

        [Fact]
        public void CheckoutNeedsAShippingMethodThenSubmitCreatesTheOrderAndOpensPayment()
        {
            InCart(1, 2, "[{id: 1, value: '2'}]");
            var page = OpenCheckout();
            // The checkout shows the seeded first address, with three spaces between the name and
            // the phone number.
            Assert.Equal("Ali   0123456789", Text(page, "nameLabel"));
            Assert.Equal("12 Jalan Kebun Kampung Baru 40000 Shah Alam", Text(page, "addressLabel"));
            // Without shipping the total is the cart's value, RM85.00.
            Assert.Equal("Total: RM85.00", Text(page, "totalLabel"));

            TapLabel(page, AppResources.Submit);
            // Submitting without a shipping method only raises the alert.
            WaitForAlert("Please select Shipping");
            TapOn(Find<View>(page, "shippingLayout"));
            var select = WaitForPage<SelectShippingPage>();
            Assert.True(Host.WaitFor(() => Find<ListView>(select, "shippingMethodListView").ItemsSource != null));
            // Rows on the shipping list are matched by the text they show, which includes the rate
            // in brackets.
            TapRow(Find<ListView>(select, "shippingMethodListView"), "Standard delivery (RM8.00)");
            WaitForPage<CheckoutPage>();
            Assert.Equal("Standard delivery", Text(page, "shippingLabel"));
            Assert.Equal("Shipping: RM8.00", Text(page, "shippingTotalLabel"));
            // The RM8.00 rate is added to the total: 85 + 8 = 93.
            Assert.Equal("Total: RM93.00", Text(page, "totalLabel"));
            TapLabel(page, AppResources.Submit);

            // Submitting leads either to the payment web view or straight to the receipt, so both
            // are accepted.
            Assert.True(Host.WaitFor(() => Current is WebviewPage || Current is ReceiptPage));
            Assert.Equal("Confirm Order?", Host.Dialogs.Last().Message);
            // The new order is looked up by Id 1001, the first id the seeded server hands out.
            var order = Host.Run(() => State.Find("orders", 1001, "Id"));
            Assert.Equal(93m, (decimal)order["OrderTotal"]);
            Assert.Equal("Standard delivery", (string)order["ShippingMethod"]);
            Assert.Equal("12 Jalan Kebun", (string)order["ShippingAddress"]["Address1"]);
            // Placing the order empties the server cart.
            Assert.Empty(ServerCart());
        }

        [Theory]
        [InlineData(120, "Failed\r\nReason: No payment received.", "Red")]
        [InlineData(0, "Successful", "Green")]
        public void PaymentReturnsToTheReceiptShowingTheOrderAndItsDetails(int price, string status, string colour)
        {
            // Sets the product's price before it goes into the cart. The theory then expects 120
            // to show a failed payment in red and 0 to show a successful one in green.
            lock (State)
                State.Find("products", 14)["price"] = price;
            InCart(14, 1);
            var page = OpenCheckout();
            // The shipping row is hidden for this product, so Submit goes ahead without asking for
            // a method.
            Assert.False(Find<View>(page, "shippingLayout").IsVisible);
            TapLabel(page, AppResources.Submit);

            var receipt = WaitForPage<ReceiptPage>();
            Assert.True(Host.WaitFor(() => receipt.BindingContext != null));
            var texts = Texts((View)receipt.Content);
            // Texts joins label values with '|', so a label, its ':' and its value appear in
            // sequence. The trailing '|' ends the status value.
            Assert.Contains($"Payment Status|:|{status}|", texts);
            Assert.Contains($"Order Total|:|RM{price}.00", texts);
            Assert.Contains("Order Number|:|1001", texts);
            Assert.Matches(@"Order Date\|:\|\d", texts);
            // Reflection reads the static Color field named by the test data, so "Red" becomes
            // Color.Red. It is compared with the colour on the receipt's Order.
            Assert.Equal((Color)typeof(Color).GetField(colour).GetValue(null), ((Solritra.Model.Order)receipt.BindingContext).OrderStatusColor);
            Tap(receipt, AppResources.Details);

            var details = WaitForPage<OrderDetailsPage>();
            Assert.Equal($"Soil test kit|RM{price}.00|x 1", Texts(Rows(Find<ListView>(details, "orderItemListView"))[0]));
            Assert.Equal(AppResources.OrderAgain, Text(details, "bottomButtonLabel"));
        }

        [Fact]
        public void AZeroTotalOrderWithNoTransactionResultShowsItsReceiptAsSuccessful()
        {
            lock (State)
            {
                // Seeded order 1 is given a zero total and no transaction result. The receipt is
                // expected to show it as successful.
                State.Find("orders", 1, "Id")["OrderTotal"] = 0;
                State.Find("orders", 1, "Id")["AuthorizationTransactionResult"] = null;
            }
            LogIn();
            Start("en");
            var buy = WaitForPage<BuyPage>();
            // Pushes the receipt for order "1" directly instead of going through checkout.
            Host.Run(() => buy.Navigation.PushAsync(new ReceiptPage("1")));

            var receipt = WaitForPage<ReceiptPage>();
            // If the receipt never loads, the failure message lists the dialogs the host recorded.
            Assert.True(Host.WaitFor(() => receipt.BindingContext != null), string.Join("; ", Host.Dialogs));
            Assert.Contains("Payment Status|:|Successful|", Texts((View)receipt.Content));
        }

        /// <summary>With no saved address, a shipping method chosen stays in the total, and Submit asks for an address.</summary>
        [Fact]
        public void CheckoutWithoutAnAddressKeepsTheShippingInTheTotalAndAsksForAnAddress()
        {
            lock (State)
                ((JArray)State.Find("customers", 1)["addresses"]).Clear();
            InCart(11, 1);
            var page = OpenCheckout();
            Assert.Equal("Total: RM18.00", Text(page, "totalLabel"));

            TapOn(Find<View>(page, "shippingLayout"));
            var select = WaitForPage<SelectShippingPage>();
            Assert.True(Host.WaitFor(() => Find<ListView>(select, "shippingMethodListView").ItemsSource != null));
            TapRow(Find<ListView>(select, "shippingMethodListView"), "Standard delivery (RM8.00)");
            WaitForPage<CheckoutPage>();
            Assert.True(Host.WaitFor(() => !((Acr.UserDialogs.RecordedUserDialogs)Acr.UserDialogs.UserDialogs.Instance).IsLoading));
            Assert.Equal("Standard delivery", Text(page, "shippingLabel"));
            // The shipping rate stays in the total without an address: 18 + 8 = 26.
            Assert.Equal("Total: RM26.00", Text(page, "totalLabel"));

            TapLabel(page, AppResources.Submit);
            WaitForAlert("Please select Delivery Address");
            // Submit leaves the user on the checkout page, and no order 1001 is created.
            Assert.Same(page, Current);
            Assert.Null(Host.Run(() => State.Find("orders", 1001, "Id")));
        }

        [Fact]
        public void CheckoutTakesAnotherAddressFromMyAddresses()
        {
            // Adds a second address after the seeded one, so My addresses lists two.
            lock (State)
                State.Find("customers", 1)["addresses"].Last.AddAfterSelf(new JObject { ["Id"] = 2, ["FirstName"] = "Siti", ["Email"] = "farm2@example.com", ["PhoneNumber"] = "0198887777",
                    ["Address1"] = "3 Lorong Sawah", ["Address2"] = "Tanjung Karang", ["City"] = "Kuala Selangor", ["ZipPostalCode"] = "45500", ["CountryId"] = 52, ["StateProvinceId"] = 6 });
            InCart(11, 1);
            var page = OpenCheckout();

            TapOn(Find<View>(page, "addressLabel"));
            var addresses = WaitForPage<MyAddressPage>();
            Assert.True(Host.WaitFor(() => Find<ListView>(addresses, "addressListView").ItemsSource != null));
            // Tapping the row with the second address's name sends it back to checkout, which
            // shows that address's name, phone and lines.
            TapRow(Find<ListView>(addresses, "addressListView"), "Siti");

            WaitForPage<CheckoutPage>();
            Assert.Equal("Siti   0198887777", Text(page, "nameLabel"));
            Assert.Equal("3 Lorong Sawah Tanjung Karang 45500 Kuala Selangor", Text(page, "addressLabel"));
        }

        [Fact]
        public void CheckoutSendsAFirstAddressWithoutEmailToBeEdited()
        {
            lock (State)
                State.Find("customers", 1)["addresses"][0]["Email"] = "";
            InCart(11, 1);
            TapLabel(OpenCart(), AppResources.Checkout);

            WaitForAlert("Please enter Email");
            WaitForPage<EditAddressPage>();
        }

        [Theory]
        [InlineData(14, 2, false, "", "Total: RM120.00")]
        [InlineData(11, 1, true, "Standard delivery", "Total: RM26.00")]
        [InlineData(11, 2, true, "", "Total: RM18.00")]
        [InlineData(16, 1, true, "Standard delivery", "Total: RM6.50")]
        public void ShippingRowShowsWhenNeededAndPicksTheOnlyMethod(int productId, int methods, bool shown, string picked, string total)
        {
            // Removes shipping methods from the end until only `methods` are left. With one method
            // left, checkout picks it by itself and shows the row.
            lock (State)
                while (State.A("shipping_methods").Count > methods)
                    State.A("shipping_methods").Last.Remove();
            InCart(productId, 1);
            var page = OpenCheckout();

            // A null shippingLabel counts as "". Picking a method and updating the total happen
            // after the page loads, so both are awaited together.
            Assert.True(Host.WaitFor(() => (Find<Label>(page, "shippingLabel").Text ?? "") == picked && Text(page, "totalLabel") == total));
            Assert.Equal(shown, Find<View>(page, "shippingLayout").IsVisible);
        }

        /// <summary>An unpaid order of one product made on the server from the cart, as checkout makes it; its id.</summary>
        int PlaceOrder(int productId)
        {
            // The cart item is what the server turns into the order.
            InCart(productId, 1);
            var address = Host.Run(() => State.Find("customers", 1)["addresses"][0].DeepClone());
            var client = new HttpClient();
            // Calls the server directly with the bearer token in Config.AccessToken, so callers
            // log in first.
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Config.AccessToken);
            // Posts an order with the iPay88 payment method and the customer's first address as
            // both billing and shipping address. The call blocks on Result.
            var reply = client.PostAsync(server.Urls.First() + "/api/orders", new StringContent(new JObject { ["order"] = new JObject
            {
                ["PaymentMethodSystemName"] = "Payments.iPay88", ["BillingAddress"] = address, ["ShippingAddress"] = address
            } }.ToString())).Result;
            // Reads the new order's Id from the reply's JSON.
            return (int)JObject.Parse(reply.Content.ReadAsStringAsync().Result)["Id"];
        }

        /// <summary>From the start, Profile, then My orders, on the given tab.</summary>
        MyOrderPage OpenMyOrders(int tab)
        {
            // Logs in only when no token is stored, because tests that call PlaceOrder have
            // already logged in.
            if (string.IsNullOrEmpty(Config.AccessToken))
                LogIn();
            Start("en");
            var buy = WaitForPage<BuyPage>();
            Assert.True(Host.WaitFor(() => Find<ListView>(buy, "latestProductListView").ItemsSource != null));
            // The Profile page opens from the footer's profileButton, found inside the footer
            // rather than on the page.
            Host.Run(() => Find<Footer>(buy, "footer").FindByName<Button>("profileButton").SendClicked());
            var profile = WaitForPage<ProfilePage>();
            // The My orders button only becomes visible once the profile has loaded.
            Assert.True(Host.WaitFor(() => Find<Button>(profile, "myOrdersButton").IsVisible));
            Click(profile, "myOrdersButton");
            var page = WaitForPage<MyOrderPage>();
            var list = Find<ListView>(page, "orderListView");
            Assert.True(Host.WaitFor(() => list.ItemsSource != null));
            // Keeps the list's current ItemsSource and waits for a new one after the tab tap,
            // which shows that the tab's orders have been fetched.
            var shown = list.ItemsSource;
            TapOn(Find<View>(page, "tabLabel" + tab));
            Assert.True(Host.WaitFor(() => list.ItemsSource != shown));
            return page;
        }

        [Fact]
        public void MyOrdersTabsListOrdersByStatusAndOpenTheirDetails()
        {
            LogIn();
            PlaceOrder(11);
            var page = OpenMyOrders(2);
            // Tab 2 has no orders yet, so the empty label shows.
            Assert.True(Find<Label>(page, "emptyLabel").IsVisible);

            // The same wait for a new ItemsSource confirms that tab 1 has loaded before its rows
            // are read.
            var shown = Find<ListView>(page, "orderListView").ItemsSource;
            TapOn(Find<View>(page, "tabLabel1"));
            Assert.True(Host.WaitFor(() => Find<ListView>(page, "orderListView").ItemsSource != shown));
            var rows = Rows(Find<ListView>(page, "orderListView"));
            Assert.Single(rows);
            // A placed, unpaid order shows on tab 1 as Pending, with the cart's RM18.00 total at
            // the end of the row.
            Assert.StartsWith("Order #1001|Pending|", Texts(rows[0]));
            Assert.EndsWith("|RM18.00", Texts(rows[0]));
            Assert.False(Find<Label>(page, "emptyLabel").IsVisible);
            TapRow(Find<ListView>(page, "orderListView"), "Order #1001");

            var details = WaitForPage<OrderDetailsPage>();
            Assert.Equal("Rich Compost 25 kg|RM18.00|x 1", Texts(Rows(Find<ListView>(details, "orderItemListView"))[0]));
            var texts = Texts((View)details.Content);
            Assert.Contains("Status|:|Pending|Payment Status|:|Pending|", texts);
            Assert.Contains("Order Total|:|RM18.00", texts);
            // The address section shows the seeded first address, one field per label.
            Assert.Contains("Address|Address 1|:|12 Jalan Kebun|Address 2|:|Kampung Baru|Postcode|:|40000|City|:|Shah Alam", texts);
        }

        [Theory]
        [InlineData("Pending", "Pending", 1, "OrangeRed")]
        [InlineData("Pending", "Paid", 1, "Red")]
        [InlineData("Processing", "Paid", 2, "Red")]
        [InlineData("Complete", "Paid", 3, "Green")]
        public void OrderStatusColours(string orderStatus, string paymentStatus, int tab, string colour)
        {
            lock (State)
            {
                // Sets order 1's statuses. The theory expects Pending/Pending in OrangeRed,
                // Pending or Processing with Paid in Red, and Complete/Paid in Green, each on the
                // tab given.
                State.Find("orders", 1, "Id")["OrderStatus"] = orderStatus;
                State.Find("orders", 1, "Id")["PaymentStatus"] = paymentStatus;
            }
            var page = OpenMyOrders(tab);

            var row = Rows(Find<ListView>(page, "orderListView")).Single();
            // Checks the text colour of the row's second label, reading the colour name through
            // reflection as in the receipt test.
            Assert.Equal((Color)typeof(Color).GetField(colour).GetValue(null), Host.Run(() => Descendants(row).OfType<Label>().ElementAt(1).TextColor));
        }

        [Theory]
        [InlineData("Leave at the gate", "Leave at the gate")]
        [InlineData("Call first\nAfter 5pm", "Call first<br>After 5pm")]
        [InlineData("<b> & co", "&lt;b&gt; &amp; co")]
        public void APaidOrderTakesANote(string typed, string sent)
        {
            LogIn();
            var id = PlaceOrder(14);
            // Marks the new order paid on the server, so its details offer Add Order Note instead
            // of Order again.
            State.MarkOrderPaid(id);
            var orders = OpenMyOrders(2);
            TapRow(Find<ListView>(orders, "orderListView"), $"Order #{id}");
            var details = WaitForPage<OrderDetailsPage>();
            Assert.Equal("Add Order Note", Text(details, "bottomButtonLabel"));

            TapOn(Find<View>(details, "bottomButtonLabel"));
            // The note popup is pushed onto the popup stack, not the navigation stack, so it is
            // awaited there.
            Assert.True(Host.WaitFor(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is AddOrderNotePopup));
            var popup = PopupNavigation.Instance.PopupStack.Last();
            // Confirming with an empty note only raises an alert.
            TapLabel(popup, AppResources.Confirm);
            WaitForAlert("Please enter Order Note");
            Type(popup, "noteEditor", typed);
            TapLabel(popup, AppResources.Confirm);

            WaitForAlert(AppResources.OrderNoteAdded);
            WaitForPage<MyOrderPage>();
            // After the note is saved, the popup is gone and the app returns to My orders.
            Assert.DoesNotContain(popup, PopupNavigation.Instance.PopupStack);
            // The note is stored as an HTML table with the order id, name, phone and text. The
            // theory shows newlines sent as <br> and <, > and & escaped.
            Assert.Equal($"<table><tr><td>Order</td><td>:</td><td>{id}</td></tr><tr><td>Name</td><td>:</td><td>Ali </td></tr>"
                + $"<tr><td>Phone</td><td>:</td><td>0123456789</td></tr><tr><td>Note</td><td>:</td><td>{sent}</td></tr></table>",
                Host.Run(() => (string)State.A("order_notes").Last["Note"]));
        }

        [Fact]
        public void AnUnpaidOrderIsOrderedAgainIntoTheCart()
        {
            LogIn();
            PlaceOrder(11);
            var orders = OpenMyOrders(1);
            TapRow(Find<ListView>(orders, "orderListView"), "Order #1001");
            var details = WaitForPage<OrderDetailsPage>();
            Assert.Equal(AppResources.OrderAgain, Text(details, "bottomButtonLabel"));

            // Order again on an unpaid order puts its items back in the cart and opens the cart.
            TapOn(Find<View>(details, "bottomButtonLabel"));

            var cart = WaitForPage<ShoppingCartPage>();
            Assert.True(Host.WaitFor(() => Text(cart, "totalQuantityLabel") == "Quantity: 1"));
            Assert.StartsWith("Rich Compost 25 kg|", Texts(Rows(Find<ListView>(cart, "cartListView")).Single()));
        }

        [Fact]
        public void AnEmptyCartOffersShopNow()
        {
            var page = OpenCart();

            // With no items, the empty layout shows instead of the confirm layout, and the toolbar
            // has no Edit item.
            Assert.True(Find<View>(page, "cartEmptyLayout").IsVisible);
            Assert.False(Find<View>(page, "confirmLayout").IsVisible);
            Assert.Empty(Host.Run(() => page.ToolbarItems.ToList()));
            Tap(Find<StackLayout>(page, "cartEmptyLayout"), "Shop Now");
            WaitForPage<BuyPage>();
        }

        [Theory]
        [InlineData(1, "fa-minus", 2, new int[0])]
        [InlineData(2, "fa-plus", 3, new[] { 5 })]
        public void QuantityStepsNeverGoBelowZeroAndZeroLeavesTheCart(int quantity, string icon, int presses, int[] saved)
        {
            InCart(11, quantity);
            var page = OpenCart();
            Toolbar(page, "Edit");

            for (var i = 0; i < presses; i++)
                Press(Rows(Find<ListView>(page, "cartListView"))[0], icon);
            Toolbar(page, "Done");

            // The saved quantities are summed for the label. An empty array sums to 0.
            Assert.True(Host.WaitFor(() => Text(page, "totalQuantityLabel") == $"Quantity: {saved.Sum()}"));
            Assert.Equal(saved, ServerCart().Select(i => (int)i["quantity"]));
        }

        /// <summary>A value the product no longer has names nothing.</summary>
        [Theory]
        [InlineData(13, "[{id: 2, value: '3'}]", "Mancozeb 80% Fungicide|Pack: 1 kg\n|RM32.00|RM28.80|x 1kg")]
        [InlineData(11, "[]", "Rich Compost 25 kg|RM18.00|x 1bag")]
        [InlineData(1, "[{id: 1, value: '9'}]", "NPK 15-15-15 Compound 25 kg|RM45.00|RM40.50|x 1bag")]
        public void CartRowsNameTheChosenAttributeValues(int productId, string attributes, string row)
        {
            InCart(productId, 1, attributes);
            var page = OpenCart();

            Assert.Equal(row, Texts(Rows(Find<ListView>(page, "cartListView")).Single()));
        }
    }
}
