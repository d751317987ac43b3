/*
 * Hosts the clinic tab's buttons. Each handler first logs a "Clinic Tab Events" analytics event
 * naming the tapped button, then moves on. The spraying calculators open their own pages. Soil and
 * water tests go through ShowProductByCategoryName with a category string. The three fertilizer
 * buttons and the diagnostic form all store a label in the static SelectedFertilizerType and then
 * open the same plant-category page titled with the crop prompt. OnAppearing loads the current
 * user under a loading indicator.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using Solritra.Common;
using Solritra.Translation;
using Xamarin.Forms.Xaml;

namespace Solritra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClinicPage : BasePage
    {
        /// <summary>
        /// Static, so the value is shared across all ClinicPage instances and outlives this page.
        /// Four handlers overwrite it, so it holds the label of whichever of those buttons was
        /// tapped last.
        /// </summary>
        public static string SelectedFertilizerType;
        /// <summary>
        /// Built per instance from two resource strings joined by a space, for example "Please
        /// select" + " " + "Crop". It becomes the name of the Category passed to the next page.
        /// </summary>
        private string selectCrop = $"{AppResources.PleaseSelect} {AppResources.Crop}";

        /// <summary>
        /// Because this is async void, only exceptions raised inside the try block are caught and
        /// reported. Anything else would escape to the caller.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                UserDialogs.Instance.ShowLoading();

                // The user is fetched only while currentUser is null, so later appearances skip
                // the call once a user is held.
                if (currentUser == null)
                {
                    currentUser = await GetCurrentUser();
                }

            }
            catch (Exception e)
            {
                HandleException(e, "Error");
            }
            finally
            {
                // Runs on both success and failure, so the indicator shown above is always
                // dismissed.
                UserDialogs.Instance.HideLoading();
            }

        }

        public ClinicPage()
        {
            InitializeComponent();
        }

        private void OnSimple(object sender, EventArgs e)
        {
            Dictionary<string, string> analytics = new Dictionary<string, string>
            {
                { "Button Clicked", "Simple Calculator" }
            };
            Microsoft.Azure.Mobile.Analytics.Analytics.TrackEvent("Clinic Tab Events", analytics);
            // The push is not awaited, so the handler returns before navigation finishes.
            Navigation.PushAsync(new SprayingGuideSimplePage());
        }

        private void OnAdvanced(object sender, EventArgs e)
        {
            Dictionary<string, string> analytics = new Dictionary<string, string>
            {
                { "Button Clicked", "Advance Calculator" }
            };

            Microsoft.Azure.Mobile.Analytics.Analytics.TrackEvent("Clinic Tab Events", analytics);
            Navigation.PushAsync(new SprayGuideAdvancedPage());
        }

        private async void OnSoilTest(object sender, EventArgs e)
        {
            Dictionary<string, string> analytics = new Dictionary<string, string>
            {
                { "Button Clicked", "Soil Test" }
            };
            Microsoft.Azure.Mobile.Analytics.Analytics.TrackEvent("Clinic Tab Events", analytics);
            // The lowercase category name is passed as-is. Awaiting it keeps the lookup inside
            // this handler's async flow.
            await ShowProductByCategoryName("soil test");
        }

        private async void OnWaterTest(object sender, EventArgs e)
        {
            Dictionary<string, string> analytics = new Dictionary<string, string>
            {
                { "Button Clicked", "Water Test" }
            };
            Microsoft.Azure.Mobile.Analytics.Analytics.TrackEvent("Clinic Tab Events", analytics);
            await ShowProductByCategoryName("water test");
        }

        private void OnCompoundGranular(object sender, EventArgs e)
        {
            Dictionary<string, string> analytics = new Dictionary<string, string>
            {
                { "Button Clicked", "Compound Granular" }
            };
            Microsoft.Azure.Mobile.Analytics.Analytics.TrackEvent("Clinic Tab Events", analytics);
            // Assigned before the push, so the value is already set when the new page is
            // constructed.
            SelectedFertilizerType = AppResources.CompoundGranularFertilizer;
            Navigation.PushAsync(new BuySubCategoryPage(new Category { id = Config.CATEGORY_PLANT, name = selectCrop }));
        }

        private void OnWaterSoluble(object sender, EventArgs e)
        {
            Dictionary<string, string> analytics = new Dictionary<string, string>
            {
                { "Button Clicked", "Water Soluble" }
            };
            Microsoft.Azure.Mobile.Analytics.Analytics.TrackEvent("Clinic Tab Events", analytics);
            // Same flow as the other fertilizer buttons; only the stored label differs.
            SelectedFertilizerType = AppResources.WaterSoluble;
            Navigation.PushAsync(new BuySubCategoryPage(new Category { id = Config.CATEGORY_PLANT, name = selectCrop }));
        }

        private void OnFoliageFertilizer(object sender, EventArgs e)
        {
            Dictionary<string, string> analytics = new Dictionary<string, string>
            {
                { "Button Clicked", "Foliage Fertilizer" }
            };
            Microsoft.Azure.Mobile.Analytics.Analytics.TrackEvent("Clinic Tab Events", analytics);
            SelectedFertilizerType = AppResources.FoliageFertilizer;
            Navigation.PushAsync(new BuySubCategoryPage(new Category { id = Config.CATEGORY_PLANT, name = selectCrop }));
        }

        private async void OnDiagnosticForm(object sender, EventArgs e)
        {
            Dictionary<string, string> analytics = new Dictionary<string, string>
            {
                { "Button Clicked", "Diagnostic Form" }
            };
            Microsoft.Azure.Mobile.Analytics.Analytics.TrackEvent("Clinic Tab Events", analytics);
            SelectedFertilizerType = AppResources.AgriculturalAdvisory;
            // Unlike the fertilizer handlers, this push is awaited. All four open the same plant
            // category with the same title.
            await Navigation.PushAsync(new BuySubCategoryPage(new Category { id = Config.CATEGORY_PLANT, name = selectCrop }));
        }
    }
}
