/*
 * Sends a password-reset request for an email address: OnRetrieve rejects an empty entry, then
 * ResetPassword posts the address and current language to the recover-password endpoint, shows the
 * reply's message and closes the page.
 */
using Acr.UserDialogs;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Solritra.Common;
using Solritra.Translation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Solritra
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ForgotPasswordPage : BasePage
  {
    public ForgotPasswordPage()
    {
      InitializeComponent();
    }

    async void OnRetrieve(object sender, EventArgs e)
    {
      var email = emailText.Text;
      if (string.IsNullOrEmpty(email))
      {
        // Null or empty input only prompts the user; no request is sent.
        await DisplayAlert("", string.Format("{0} {1}", AppResources.PleaseEnter, AppResources.Email), "OK");
        return;
      }

      await ResetPassword(email);
    }

    async Task ResetPassword(string email)
    {
      try
      {
        UserDialogs.Instance.ShowLoading();
        // The body is empty; email and language travel as query parameters, and a null value is
        // dropped from the query rather than sent.
        var result = await "https://b2b.shop.example".AppendPathSegment("api", false)
          .AppendPathSegment("customers", false)
          .AppendPathSegment("recoverpassword", false)
          .SetQueryParams(new
          {
            email,
            language = Config.LanguageID
          }, Flurl.NullValueHandling.Remove)
          .PostStringAsync("")
          .ReceiveString();


        JObject objectValue = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(result);
        await DisplayAlert("", objectValue["msg"].ToString(), "OK");
        // The page closes only after the user dismisses the alert.
        await Navigation.PopAsync();
      }
      catch (Exception ex)
      {
        // Network errors, non-success status codes and unparsable replies all end here, leaving
        // the page open.
        HandleException(ex, "Error");
      }
      finally
      {
        // Runs on success and failure alike, so the loading overlay never stays up.
        UserDialogs.Instance.HideLoading();
      }
    }
  }
}
