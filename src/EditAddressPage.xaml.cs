/*
 * A page that adds or edits one customer address. It fills its entries from the given Address and
 * a list of states, checks the input, and then saves or deletes the address through the server's
 * customers API. If the address Id is empty, the page is in add mode and has no delete action;
 * otherwise it also offers Delete. After a save or delete succeeds, it reloads the current user
 * from the server and pops itself off the navigation stack.
 */
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Flurl;
using Flurl.Http;
using Flurl.Http.Content;
using Newtonsoft.Json;
using Solritra.Common;
using Xamarin.Forms;
using Solritra.Translation;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace Solritra
{
    public partial class EditAddressPage
    {
        /// <summary>
        /// Holds only the last toolbar item created; in edit mode it is first the Delete item and
        /// is then overwritten by the Save item.
        /// </summary>
        ToolbarItem toolbarItem;

        /// <summary>
        /// The same instance the caller passed in; SaveCommand writes the form values back into it,
        /// so the caller sees the changes.
        /// </summary>
        Address address;
        public EditAddressPage(Address address)
        {
            InitializeComponent();

            Title = $"{AppResources.Edit} {AppResources.Address}";
            // An empty or null Id means the address is not yet stored on the server, so the page
            // is titled Add and offers no delete action.
            if (String.IsNullOrEmpty(address.Id))
            {
                Title = $"{AppResources.Add} {AppResources.Address}";
            }
            else
            {
                toolbarItem = new ToolbarItem
                {
                    Command = new Command(DeleteCommand),
                    Text = AppResources.Delete
                };

                ToolbarItems.Add(toolbarItem);
            }

            toolbarItem = new ToolbarItem
            {
                Command = new Command(SaveCommand),
                Text = AppResources.Save
            };

            ToolbarItems.Add(toolbarItem);

            this.address = address;

            address1Label.Text = $"{AppResources.Address} 1";
            address2Label.Text = $"{AppResources.Address} 2";

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Not awaited, and it runs on every appearance, so the state list is fetched again and
            // the entries are refilled from the address each time the page is shown.
            InitData();
        }

        async Task InitData()
        {
            try
            {
                UserDialogs.Instance.ShowLoading();

                var states = await GetStates();
                statePicker.ItemsSource = states;

                // Only present values are copied, so empty fields keep whatever the XAML gives the
                // entries by default.
                if (!String.IsNullOrEmpty(address.FirstName))
                {
                    fullNameEntry.Text = address.FirstName;
                }

                if (!String.IsNullOrEmpty(address.PhoneNumber))
                {
                    phoneEntry.Text = address.PhoneNumber;
                }

                if (!String.IsNullOrEmpty(address.Email))
                {
                    emailEntry.Text = address.Email;
                }

                if (address.Company != null)
                {
                    companyEntry.Text = address.Company;
                }

                if (address.Address1 != null)
                {
                    address1Entry.Text = address.Address1;
                }

                if (address.Address2 != null)
                {
                    address2Entry.Text = address.Address2;
                }

                if (address.ZipPostalCode != null)
                {
                    postcodeEntry.Text = address.ZipPostalCode;
                }

                if (address.City != null)
                {
                    cityEntry.Text = address.City;
                }

                if (address.StateProvinceId != null)
                {
                    // Matches the stored id against the fetched states; if none matches, Find
                    // returns null and no state is selected.
                    statePicker.SelectedItem = states.Find(s => s.id == address.StateProvinceId);
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        bool Validated()
        {
            // The checks run in this order and stop at the first failure, which shows an alert
            // without awaiting it.
            if (fullNameEntry.Text.Trim().Length == 0)
            {
                DisplayAlert("", $"{AppResources.PleaseEnter} {AppResources.FullName}",
                    "OK");
                return false;
            }

            if (phoneEntry.Text.Trim().Length == 0)
            {
                DisplayAlert("", $"{AppResources.PleaseEnter} {AppResources.MobilePhone}",
                    "OK");
                return false;
            }

            // The trimmed number must begin with "01"; for example " 0123456789" passes, while
            // "+44123" fails.
            if (!phoneEntry.Text.Trim().StartsWith("01"))
            {
                DisplayAlert("", AppResources.InvalidPhone,
                    "OK");
                return false;
            }

            // The emptiness check uses the untrimmed text, but the pattern below is tested against
            // the trimmed text.
            if (String.IsNullOrEmpty(emailEntry.Text))
            {
                DisplayAlert("", $"{AppResources.PleaseEnter} {AppResources.Email}",
                    "OK");
                return false;
            }

            var emailRegex = new Regex(@"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$",
                RegexOptions.IgnoreCase);
            if (!emailRegex.IsMatch(emailEntry.Text.Trim()))
            {
                DisplayAlert("", $"{AppResources.Email} {AppResources.Invalid}",
                    "OK");
                return false;
            }

            if (address1Entry.Text.Trim().Length == 0)
            {
                DisplayAlert("", $"{AppResources.PleaseEnter} {AppResources.Address} 1",
                    "OK");
                return false;
            }

            if (postcodeEntry.Text.Trim().Length == 0)
            {
                DisplayAlert("", $"{AppResources.PleaseEnter} Postcode",
                    "OK");
                return false;
            }

            if (cityEntry.Text.Trim().Length == 0)
            {
                DisplayAlert("", $"{AppResources.PleaseEnter} {AppResources.City}",
                    "OK");
                return false;
            }

            // Company and Address 2 are not checked, so they may be left blank.
            if (statePicker.SelectedItem == null)
            {
                DisplayAlert("", $"{AppResources.PleaseSelect} {AppResources.State}",
                    "OK");
                return false;
            }

            return true;
        }

        async void SaveCommand()
        {
            try
            {
                UserDialogs.Instance.ShowLoading();

                // Loading is shown before validation, and the return still passes through finally,
                // which hides it again.
                if (!Validated())
                {
                    return;
                }

                if (String.IsNullOrEmpty(address.Id))
                {
                    // "0" is the Id sent to the server for an address that does not exist yet.
                    address.Id = "0";
                }

                address.FirstName = fullNameEntry.Text.Trim();
                address.LastName = "";
                address.PhoneNumber = phoneEntry.Text.Trim();
                address.Email = emailEntry.Text.Trim();
                address.Company = companyEntry.Text.Trim();
                address.Address1 = address1Entry.Text.Trim();
                address.Address2 = address2Entry.Text.Trim();
                address.City = cityEntry.Text.Trim();
                address.ZipPostalCode = postcodeEntry.Text.Trim();
                address.StateProvinceId = (statePicker.SelectedItem as State).id;
                address.CountryId = Config.COUNTRY_ID;
                address.CreatedOnUtc = System.DateTime.UtcNow;
                // The outgoing customer carries only this one address.
                currentUser.addresses.Clear();
                currentUser.addresses.Add(address);

                // These fields are set to null so that the serializer below, which ignores nulls,
                // leaves them out of the request body; the local currentUser is then replaced by a
                // fresh copy from the server.
                currentUser.email = null;
                currentUser.billing_address = null;
                currentUser.first_name = null;
                currentUser.last_name = null;
                currentUser.image = null;
                currentUser.password = null;
                currentUser.role_ids = null;
                currentUser.username = null;
                currentUser.vendor = null;

                // The server expects the customer object wrapped under a "customer" property.
                var customer = new { customer = currentUser };

                var json = JsonConvert.SerializeObject(customer,
                    Formatting.Indented,
                    new JsonSerializerSettings
                    {
                        NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
                    });

                // Sends PUT {ServerUrl}/api/customers/{currentUser.id} with the bearer token; any
                // failure goes to the catch block and skips the refresh and navigation.
                await $"{Config.ServerUrl}/api/"
                    .AppendPathSegment("customers")
                    .AppendPathSegment(currentUser.id)
                    .WithOAuthBearerToken(Config.AccessToken)
                    .PutStringAsync(json);

                currentUser = await GetCurrentUser();

                await DisplayAlert("", AppResources.ProfileUpdated, "OK");
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        async void DeleteCommand()
        {
            try
            {
                // Asks for confirmation before showing the loading dialog, so cancelling returns
                // without contacting the server.
                var result = await DisplayAlert("", $"{AppResources.Confirm} {AppResources.Delete}",
                    AppResources.Confirm, AppResources.Cancel);

                if (result == false)
                {
                    return;
                }

                UserDialogs.Instance.ShowLoading();

                // Sends DELETE
                // {ServerUrl}/api/customers/address/{address.Id}?customerId={currentUser.id}; with
                // NullValueHandling.Remove, a null customer id is dropped from the query instead
                // of being sent empty.
                await $"{Config.ServerUrl}/api/"
                    .AppendPathSegment("customers")
                    .AppendPathSegment("address")
                    .AppendPathSegment(address.Id)
                    .SetQueryParams(new { customerId = currentUser.id }, Flurl.NullValueHandling.Remove)
                    .WithOAuthBearerToken(Config.AccessToken)
                    .DeleteAsync();

                // Reloads the current user so that its address list reflects the deletion before
                // the page closes.
                currentUser = await GetCurrentUser();

                await DisplayAlert("", AppResources.ProfileUpdated, "OK");
                await Navigation.PopAsync();
            }
            catch (Exception ex)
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
