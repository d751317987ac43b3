/*
 * Registers a new customer account from the form on this page. The constructor starts
 * InitDropdown, which fills the role, plant and farm-size pickers from config endpoints and shows
 * the plant and farm-size pickers only for the grower role. OnSubmit trims the entries and runs
 * Validated, which stops at the first problem, shows one alert and tracks a "Registration Failed"
 * event with a Reason. When all checks pass, OnSubmit posts a JSON customer record and then signs
 * in through LoginPage with the same username and password.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Linq;
using Solritra.Common;
using Acr.UserDialogs;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Solritra.Model;
using Flurl.Http;
using Flurl;
using Solritra.Translation;

using Microsoft.Azure.Mobile.Analytics;
using System.Threading.Tasks;

namespace Solritra
{
    public partial class RegisterPage : BasePage
    {
        public RegisterPage()
        {
            InitializeComponent();
            // InitDropdown is started but not awaited, so the constructor returns and the page
            // appears while the pickers are still loading.
            InitDropdown();
       }


        async void OnSubmit(object sender, EventArgs e)
        {
            // Each entry is trimmed before validation, so an entry of only spaces counts as empty.
            // The password is also trimmed, and that trimmed value is what gets sent and used to
            // log in.
            var mobileNumber = phoneText.Text.Trim();
            var email = emailText.Text.Trim();
            var name = fullNameText.Text.Trim();
            var password = passwordText.Text.Trim();
            if (!Validated(mobileNumber, password, name, email))
                return;
            // The loading spinner is shown only after validation passes. The finally block hides
            // it on every path out of the try.
            UserDialogs.Instance.ShowLoading();
            try
            {
                // The role list always starts with 3 and 5, then the chosen role, then the plant
                // if one is picked. For example, role 7 with plant 16 gives [3, 5, 7, 16].
                var role_ids = new List<int> { 3, 5 };
                // Validated has already rejected a missing role, so SelectedItem is not null here.
                role_ids.Add((rolePicker.SelectedItem as CustomerRole).id);

                if(plantPicker.SelectedItem != null)
                    role_ids.Add((plantPicker.SelectedItem as CustomerRole).id);
     
                var address = new Address
                {
                    FirstName = name,
                    CountryId = Config.COUNTRY_ID,
                    PhoneNumber = mobileNumber,
                    CreatedOnUtc =  DateTime.UtcNow
                };

                // The custom attribute list stays empty unless a farm size is chosen. When one is,
                // its Id is sent as a string, so Id 4 becomes "4".
                List<ProductItemAttribute> itemAttributes = new List<ProductItemAttribute>();
                if(farmSizePicker.SelectedItem != null)
                    itemAttributes.Add(new ProductItemAttribute
                    {
                        id = Config.ATTRIBUTE_FARM_SIZE,
                        value = ((farmSizePicker.SelectedItem as CustomerAttributeValue).Id).ToString()
                    }) ;

                // The anonymous wrapper makes the serialized body take the form {"customer":
                // {...}}.
                var root = new
                {
                    customer = new Customer()
                    {
                        username = mobileNumber,
                        email = email,
                        first_name = name,
                        password = password,
                        role_ids = role_ids,
                        addresses = new List<Address>() { address },
                        custom_attributes = itemAttributes
                    }
                };
                // NullValueHandling.Ignore leaves out every Customer or Address member that is
                // still null instead of writing it as null.
                var json = JsonConvert.SerializeObject(root, Formatting.Indented, new JsonSerializerSettings
                {
                    NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
                });

				// With default settings, Flurl throws FlurlHttpException for a non-success status,
				// so a rejected registration goes to the catch block.
				var responseString = await "https://b2b.farmstore.example"
                    .AppendPathSegment("api")
                    .AppendPathSegment("customers")
                    .SetQueryParams(new
                    {
                        language = Config.LanguageID
                    })
                    .PostStringAsync(json)
                    .ReceiveString();
                // The response body is parsed only as a check: text that is not valid JSON throws
                // here and is reported as a failed registration.
                JsonConvert.DeserializeObject<JObject>(responseString);
                // The spinner is hidden before the success alert so that it does not cover the
                // dialog.
                UserDialogs.Instance.HideLoading();
                await DisplayAlert("", AppResources.RegisterSucessfully, "OK");
                var login = new LoginPage();
                // A non-empty string from Login is treated as an error message and shown. An empty
                // string means the new account signed in.
                var result = await login.Login(root.customer.username, root.customer.password);
                if (result != "")
                    await DisplayAlert(AppResources.UnableLogin, result, "OK");
            }
            catch (Exception ex)
            {
                // Failures from the post, the parse or the login all reach this block. Each one
                // gets the RegisterFailed alert and an analytics event carrying the exception
                // message.
                HandleException(ex, AppResources.RegisterFailed);

                string eventName = "Registration Failed";
                Dictionary<string, string> eventData = new Dictionary<string, string>();

                eventData.Add("Reason", "Exception");
                eventData.Add("Exception", ex.Message);

                Analytics.TrackEvent(eventName, eventData);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();

            }
        }

        /// <summary>
        /// The checks run in a fixed order: mobile, email present, email format, full name,
        /// password, role, then plant and farm size for growers only, and finally the terms
        /// checkbox. Only the first failure is reported.
        /// </summary>
        bool Validated(string username, string password, string fullName, string email)
        {
            if (username.Length == 0)
            {
                DisplayAlert("", $"{AppResources.PleaseEnter} {AppResources.MobilePhone}", "OK");

                string eventName = "Registration Failed";
                Dictionary<string, string> eventData = new Dictionary<string, string>();

                eventData.Add("Reason", "Mobile Missing");

                Analytics.TrackEvent(eventName, eventData);

                return false;
            }

            if (string.IsNullOrEmpty(email))
            {
                DisplayAlert("", $"{AppResources.PleaseEnter} {AppResources.Email}", "OK");

                string eventName = "Registration Failed";
                Dictionary<string, string> eventData = new Dictionary<string, string>();

                eventData.Add("Reason", "Email Missing");

                Analytics.TrackEvent(eventName, eventData);

                return false;
            }

            // The pattern accepts either a quoted local part or a dotted one that starts and ends
            // with a letter or digit. The domain must be either a bracketed IPv4 literal or dotted
            // labels. Matching ignores case, so upper-case letters pass wherever lower-case ones do.
            Regex regex = new Regex("^(?(\")(\".+?(?<!\\\\)\"@)|(([0-9a-z]((\\.(?!\\.))|[-!#\\$%&'\\*\\+/=\\?\\^`\\{\\}\\|~\\w])*)(?<=[0-9a-z])@))"
               + "(?(\\[)(\\[(\\d{1,3}\\.){3}\\d{1,3}\\])|(([0-9a-z][-\\w]*[0-9a-z]*\\.)+[a-z0-9][\\-a-z0-9]{0,22}[a-z0-9]))$", RegexOptions.IgnoreCase);

            if (!regex.IsMatch(email))
            {
                DisplayAlert("", $"{AppResources.Email} {AppResources.Invalid}", "OK");

                string eventName = "Registration Failed";
                Dictionary<string, string> eventData = new Dictionary<string, string>();

                eventData.Add("Reason", "Email Invalid");

                Analytics.TrackEvent(eventName, eventData);

                return false;
            }

            if (fullName.Length == 0)
            {
                DisplayAlert("", $"{AppResources.PleaseEnter} {AppResources.FullName}", "OK");
                string eventName = "Registration Failed";
                Dictionary<string, string> eventData = new Dictionary<string, string>();

                eventData.Add("Reason", "Full Name Missing");

                Analytics.TrackEvent(eventName, eventData);

                return false;
            }

            if (password.Length == 0)
            {
                DisplayAlert("", $"{AppResources.PleaseEnter} {AppResources.Password}", "OK");

                string eventName = "Registration Failed";
                Dictionary<string, string> eventData = new Dictionary<string, string>();

                eventData.Add("Reason", "Password Missing");

                Analytics.TrackEvent(eventName, eventData);

                return false;
            }

            if (rolePicker.SelectedItem == null)
            {
                DisplayAlert("", $"{AppResources.PleaseEnter} {AppResources.Field}", "OK");

                string eventName = "Registration Failed";
                Dictionary<string, string> eventData = new Dictionary<string, string>();

                eventData.Add("Reason", "Field Missing");

                Analytics.TrackEvent(eventName, eventData);

                return false;
            }

            // Plant and farm size are required only for ROLE_GROWER. These are the same two
            // pickers that InitDropdown shows for that role.
            if ((rolePicker.SelectedItem as CustomerRole).id == Config.ROLE_GROWER)
            {
                if (plantPicker.SelectedItem == null)
                {
                    DisplayAlert("", $"{AppResources.PleaseEnter} {AppResources.Plant}", "OK");

                    string eventName = "Registration Failed";
                    Dictionary<string, string> eventData = new Dictionary<string, string>();

                    eventData.Add("Reason", "Plant Missing");

                    Analytics.TrackEvent(eventName, eventData);

                    return false;
                }

                if (farmSizePicker.SelectedItem == null)
                {
                    // The prompt uses the picker Title, which InitDropdown sets from the farm-size
                    // attribute name.
                    DisplayAlert("", $"{AppResources.PleaseEnter} {farmSizePicker.Title}", "OK");

                    string eventName = "Registration Failed";
                    Dictionary<string, string> eventData = new Dictionary<string, string>();

                    eventData.Add("Reason", "Farm Size Missing");

                    Analytics.TrackEvent(eventName, eventData);

                    return false;
                }
            }

            if (!agreeCheckbox.IsChecked)
            {
                DisplayAlert("", $"{AppResources.PleaseAgree} {AppResources.TnC}", "OK");
                string eventName = "Registration Failed";
                Dictionary<string, string> eventData = new Dictionary<string, string>();

                eventData.Add("Reason", "Do not agree TnC");

                Analytics.TrackEvent(eventName, eventData);

                return false;
            }
          
            return true;
        }

        /// <summary>
        /// Three GET requests run one after another, each with the current language. Any failure
        /// stops the remaining steps, so later pickers may stay empty.
        /// </summary>
        async Task InitDropdown()
        {
            UserDialogs.Instance.ShowLoading();
            try
            {
                // Both pickers start hidden and appear only after a grower role is chosen.
                plantPicker.IsVisible = false;
                farmSizePicker.IsVisible = false;


                var responseString = await "https://b2b.farmstore.example/api/config"
                .AppendPathSegment("customer")
                .AppendPathSegment("customattribute")
                .AppendPathSegment("1")
                .SetQueryParams(new
                {
                    language = Config.LanguageID
                })
                .GetStringAsync();
                var plantAttribute = JsonConvert.DeserializeObject<CustomerAttribute>(responseString);

                responseString = await "https://b2b.farmstore.example/api/config"
                .AppendPathSegment("customer")
                .AppendPathSegment("customattribute")
                .AppendPathSegment(Config.ATTRIBUTE_FARM_SIZE)
                .SetQueryParams(new
                {
                    language = Config.LanguageID
                })
                .GetStringAsync();
                var farmSizeAttribute = JsonConvert.DeserializeObject<CustomerAttribute>(responseString);
                farmSizePicker.Title = farmSizeAttribute.Name;
                // Items are copied into a list before being assigned as the picker's source.
                farmSizePicker.ItemsSource = farmSizeAttribute.CustomerAttributeValues.ToList();               



                responseString = await "https://b2b.farmstore.example"
                .AppendPathSegment("api")
                .AppendPathSegment("config")
                .AppendPathSegment("nonsystemroles")
                .SetQueryParams(new
                {
                    language = Config.LanguageID
                })
                .GetStringAsync();
                var result = JsonConvert.DeserializeObject<JObject>(responseString);
                // If the response has no "Roles" key, the role picker stays empty and Validated
                // will stop at the role check.
                if (result["Roles"] != null)
                {
                    var roles = JsonConvert.DeserializeObject<List<CustomerRole>>(result["Roles"].ToString());

                    // Roles are split at id 14. Ids up to 14, such as 14, go to the role picker,
                    // and ids above it, such as 15, go to the plant picker. OnSubmit adds the
                    // chosen id from each picker to role_ids.
                    var plant = roles.Where(r => r.id > 14).ToList();
                    roles = roles.Where(r => r.id <= 14).ToList();
                    rolePicker.ItemsSource = roles;
                    plantPicker.ItemsSource = plant;
                    // Visibility changes when the role picker loses focus, not when its selection
                    // changes. Picking a non-grower role hides both pickers, and a null selection
                    // leaves them as they are.
                    rolePicker.Unfocused += (sender, e) =>
                    {
                        var role = (CustomerRole)( ( Picker)sender).SelectedItem;
                        if (role != null) 
                        {
                            plantPicker.IsVisible = role.id == Config.ROLE_GROWER;
                            farmSizePicker.IsVisible = role.id == Config.ROLE_GROWER;
                        }
                                         
                    };
                }
                UserDialogs.Instance.HideLoading();

            }
            catch (Exception ex)
            {
                // Loading errors are shown with the plain "Error" text, and the page stays open
                // with whatever pickers were already filled.
                HandleException(ex, "Error");
            }
            finally
            {
                UserDialogs.Instance.HideLoading();

            }
        }


        /// <summary>
        /// Opens the terms-of-service page in a WebviewPage titled with the TnC text, pushed onto
        /// the current navigation stack.
        /// </summary>
        void OnTnC(object sender, EventArgs e)
        {
            var link = "https://corp.farmstore.example/en/terms-of-service/";
            var page = new WebviewPage(link, AppResources.TnC, false, false);
            Navigation.PushAsync(page);
        }
    }
}
