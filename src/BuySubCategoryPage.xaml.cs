using Acr.UserDialogs;
using FFImageLoading.Forms;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Solritra
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BuySubCategoryPage : Common.BasePage
	{
		Category category;
        private System.Timers.Timer _timer;
        List<JsonImage> ads;

        public BuySubCategoryPage(Category category)
		{
			InitializeComponent();

			this.category = category;
			
			// The category list is loaded once, when the page is constructed, not on every
			// OnAppearing.
			Device.BeginInvokeOnMainThread(async () =>
			{
				await GetCategories();
			});
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
			Title = category.name;

            // On the first appearance the timer is still null; GetCategories creates and starts
            // it. On later appearances it resumes here.
            if (_timer != null)
                _timer.Enabled = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Stops the banner rotation while the page is hidden; OnAppearing restarts it.
            if (_timer != null) {
                _timer.Stop();
                _timer.Enabled = false;

            }
        }


        private async Task GetCategories()
		{
			try
			{
				UserDialogs.Instance.ShowLoading();

				//get content only with name
				string columns = "name";

				//reload all content for all crops
				if (category.id == Config.CATEGORY_PLANT)
					columns = "";
				
				var response = await Config.ApiLink
					.AppendPathSegment("categories")
					.SetQueryParams(new
					{
						parent_id = category.id,
						status = "published",
                        columns = columns,
						lang = Config.LanguageID
					})
					.WithOAuthBearerToken(Config.AccessToken)
					.GetStringAsync();

				JObject jsonResponse = JsonConvert.DeserializeObject<JObject>(response);
				if (jsonResponse["categories"] != null)
				{
					var categories = JsonConvert.DeserializeObject<List<Category>>(jsonResponse["categories"].ToString());
					if (categories.Count > 0)
					{
                        // Packs the categories three to a row so they fit the three-column cell
                        // template. Each column binds to Item1, Item2 or Item3.
                        subCategoryListView.ItemsSource = new ThreeColumnList<Category>(categories).ModelPairs;
                    }
                        else
					{
						// When a category has no subcategories, this page forwards straight to a
						// destination page. DisplayProduct then removes this page from the stack,
						// so Back skips it, and it needs no ads.
						Device.BeginInvokeOnMainThread(DisplayProduct);
						return;
					}
				}

                //load ads
                var adResponse = await Config.ApiLink
                        .AppendPathSegment("config")
                        .AppendPathSegment("slider")
                        .SetQueryParams(new
                        {
                            lang = Config.LanguageID
                        })
                        .GetStringAsync();

                var adObj = JsonConvert.DeserializeObject<List<JsonImage>>(adResponse);
                ads = adObj.Where(b => b.position == 1).ToList();

                bottomCarousel.ItemsSource = ads;


                // Each page has its own timer, made once the ads have loaded; OnDisappearing stops
                // it and OnAppearing restarts it.
                _timer = new System.Timers.Timer(Config.BannerRotateInterval);
                _timer.Elapsed += _timer_Elapsed;
                _timer.Enabled = true;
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

		private async void DisplayProduct()
		{
			//if the selected tab is KB open cropKB upon entering crop category
			if (Common.Footer.SelectedTab == Config.Tabs.KB)
			{
				var cropKB = new WikiPage(category);
				await Navigation.PushAsync(cropKB);
                Microsoft.Azure.Mobile.Analytics.Analytics.TrackEvent("Crop Category for KB", new System.Collections.Generic.Dictionary<string, string> {
                    { "Id", category.id.ToString() },
                    { "Name", category.name }, {
                                       "Destionation", "KB"
                    }
                });
            }
			//if the selected tab is clinic open clinicdetail page or calculator page upon entering crop category
			else if (Common.Footer.SelectedTab == Config.Tabs.Clinic)
			{
				// The fertilizer type is compared against localized resource strings. If the type
				// matches none of them, no page is pushed, but the event is still tracked and this
				// page is still removed.
				if (ClinicPage.SelectedFertilizerType == Translation.AppResources.CompoundGranularFertilizer)
				{
					await Navigation.PushAsync(new SoilFertilizerCalculatorPage(category));
				} else if (ClinicPage.SelectedFertilizerType == Translation.AppResources.WaterSoluble)
				{
					await Navigation.PushAsync(new SoillessAbSolutionPage(category));
				}else if(ClinicPage.SelectedFertilizerType == Translation.AppResources.FoliageFertilizer)
				{
					await Navigation.PushAsync(new FoliageFertilizerPage(category));
				}
				else if(ClinicPage.SelectedFertilizerType == Translation.AppResources.AgriculturalAdvisory)
				{
					await Navigation.PushAsync(new DiagnosticPage(category));
				}
                Microsoft.Azure.Mobile.Analytics.Analytics.TrackEvent("Crop Category for Clinic", new System.Collections.Generic.Dictionary<string, string> {
                    { "Id", category.id.ToString() },
                    { "Name", category.name }, {
                                       "Destionation", ClinicPage.SelectedFertilizerType
                    }
                });
			}
			// if the selected tab is market open product listing page upon entering crop category
			else
			{
				var productListing = new ProductListingPage(category);
				await Navigation.PushAsync(productListing);
                Microsoft.Azure.Mobile.Analytics.Analytics.TrackEvent("Crop Category for Product", new System.Collections.Generic.Dictionary<string, string> {
                    { "Id", category.id.ToString() },
                    { "Name", category.name }, {
                                       "Destionation", "Product Listing"
                    }
                });
			}

			// Runs after whichever page was pushed, so this page is removed from the stack after
			// navigation has already happened.
			Navigation.RemovePage(this);
		}

        private void _timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (bottomCarousel == null)
                return;

            // Every tick moves the carousel one slide forward and wraps back to the first slide
            // after the last one. With 3 ads, positions go 0, 1, 2, 0. The ads list is assigned
            // before the timer is created, so it is never null by the time this handler runs.
            var count = ads.Count;
            var currentPosition = bottomCarousel.Position;

            if (++currentPosition >= count)
            {
                currentPosition = 0;
            }

            // Elapsed fires on a thread-pool thread, so Position has to be set on the UI thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                bottomCarousel.Position = currentPosition;
            });
        }

        private void bottomCarousel_Tapped(object sender, System.EventArgs e)
        {
            // Uses the carousel's current position to pick the tapped ad, since the item template
            // does not pass the ad itself.
            var item = ads[bottomCarousel.Position];
            var webview = new WebviewPage(item.attachment, item.title, false, true);
            Navigation.PushAsync(webview);
        }

    }
}
