/*
 * Lets the signed-in customer view and edit their name, email and profile photo. Each time the
 * page appears, the current user is fetched and copied into the fields. Saving validates the
 * fields, writes them onto the shared currentUser object and PUTs that object to the customers
 * API. It then refetches the user and leaves the page. A new photo is stored as base64 on the same
 * currentUser, so it is only sent with the next save. A loading dialog covers each network step
 * and is hidden in a finally block.
 */
using FFImageLoading.Forms;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Media.Abstractions;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Solritra.Common;
using Acr.UserDialogs;
using Solritra.Translation;

namespace Solritra
{
	public partial class EditProfilePage : BasePage
	{
		public EditProfilePage()
		{
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Also runs when returning from the address page, so the fields are refilled from a
			// fresh fetch.
			InitData();
		}

		async void OnEdit(object sender, EventArgs e)
		{
			await UpdateDetails();
		}
            
        async void OnChangePhoto(object sender, EventArgs e)
        {
            var file = await TakePhoto();

            AddImage(file);
        }

        void OnAddress(object sender, EventArgs e)
        {
            Navigation.PushAsync(new MyAddressPage(""));
        }

		async Task InitData()
		{
            try
            {
                UserDialogs.Instance.ShowLoading();
    			currentUser = await GetCurrentUser();

    			fullNameText.Text = currentUser.first_name;
    			phoneLabel.Text = currentUser.username;

    			if (currentUser.email != null)
    			{
    				emailText.Text = currentUser.email;
    			}

    			if (currentUser.image != null)
    			{
    				profileImage.Source = currentUser.image.src;
    			}
            }
            catch(Exception e)
            {
                HandleException(e, "Error");
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
		}

		async Task UpdateDetails()
		{
            try
            {
                UserDialogs.Instance.ShowLoading();
                // The early return still passes through finally, so the loading dialog is hidden.
                if (!Validated())
                    return;

                currentUser.first_name = fullNameText.Text.Trim();
                currentUser.email = emailText.Text.Trim();

                // Keeps the first saved address's name and email in step with the profile.
                if (currentUser.addresses != null && currentUser.addresses.Count > 0)
                {
                    var address = currentUser.addresses[0];
                    address.FirstName = currentUser.first_name;
                    address.Email = currentUser.email;
                }

                // Setting these to null drops them from the request body, because serialization
                // ignores null values.
                currentUser.billing_address = null;
                currentUser.username = null;
                currentUser.role_ids = null;
                currentUser.vendor = null;

                // The API expects the user nested under a "customer" key.
                var customer = new
                {
                    customer = currentUser
                };

                var data = JsonConvert.SerializeObject(customer, Formatting.Indented, new JsonSerializerSettings { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });

                // Builds .../api/customers/{id}?LanguageID=... and sends it with the bearer token.
                string json = await "https://b2b.store.example"
            .AppendPathSegment("api")
            .AppendPathSegment("customers")
            .AppendPathSegment(currentUser.id)
            .SetQueryParams(new
            {
                Config.LanguageID
            }).WithOAuthBearerToken(Config.AccessToken).PutStringAsync(data).ReceiveString();

                    JsonConvert.DeserializeObject<JObject>(json);

    				// The user is refetched so currentUser reflects what the server stored.
    				currentUser = await GetCurrentUser();
                await DisplayAlert(AppResources.Successful, AppResources.ProfileUpdated, "OK");
                await Navigation.PopAsync();
			  }
			  catch (Exception e)
			  {
				HandleException(e, "Error");
			  }
			  finally
			  {
				UserDialogs.Instance.HideLoading();
			  }
		}

       void AddImage(MediaFile file)
        {
            if (file != null)
            {
                currentUser.image = new JsonImage();
                // Replaces any existing image object and reads the whole file into memory for the
                // upload.
                currentUser.image.attachment = Convert.ToBase64String(File.ReadAllBytes(file.Path));

                // The factory opens the stream before disposing the media file and hands that
                // stream to the image.
                profileImage.Source = ImageSource.FromStream(() =>
                {
                    var stream = file.GetStream();
                    file.Dispose();
                    return stream;
                });
            }
        }

		bool Validated()
		{
            
			if (fullNameText.Text.Trim().Length == 0)
			{
				DisplayAlert("", $"{AppResources.PleaseEnter} {AppResources.FullName}", "OK");

				return false;
			}

			// Whitespace-only input trims to empty and is rejected.
			if (string.IsNullOrEmpty(emailText.Text.Trim()))
			{
				DisplayAlert("", $"{AppResources.PleaseEnter} {AppResources.Email}", "OK");

				return false;
			}

            return true;
		}
    }
}
