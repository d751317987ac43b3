/*
 * Shows a soilless recipe's total nutrient amounts next to the crop's baseline values, which come
 * from a web service. The constructor keeps the fertilizer entries that have a primary or
 * secondary PPM and sets the header labels. On each appearance, GetBaseline fetches the crop's
 * nutrients, builds baseline text, sums PPM per element, scales the sums by the concentration
 * factor and binds the sorted rows. OnDone returns to the root page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using Solritra.Clinic;
using Solritra.Common;
using Solritra.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Solritra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SoillessResultPage : BasePage
    {
        private int cropId;
        private int concentrationFactor;
        private List<FertilizerPPM> ppmList;
        public SoillessResultPage(int cropId, int concentrationFactor, List<FertilizerPPM> ppmList)
        {
            InitializeComponent();

            // Drops entries whose primary and secondary PPM are both null, so they add nothing to
            // the sums below.
            this.ppmList = ppmList.Where(p => p.PPM != null || p.SecondaryElementPPM != null).ToList();
            this.cropId = cropId;
            this.concentrationFactor = concentrationFactor;
            totalNutrientLabel.Text = string.Format("{0} {1}", Translation.AppResources.Total, Translation.AppResources.Nutrient);
            baselineLabel.Text = string.Format("{0} (1 {1} {2} / {3})", Translation.AppResources.Baseline, Translation.AppResources.Tonnes,
                                              Translation.AppResources.Crop, Translation.AppResources.Hectare);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs again every time the page appears, so the baseline is fetched again and the
            // list rebuilt. Errors are caught inside GetBaseline.
            GetBaseline();
        }

        async Task GetBaseline()
        {
            try
            {
                UserDialogs.Instance.ShowLoading();

                var data = new Dictionary<string, string>();
                foreach (var p in ppmList)
                {
                    if (p.PPM > 0 && p.Element != null)
                    {
                        data[p.Element] = p.PPM.ToString();
                    }
                }

                data["majorFactor"] = concentrationFactor.ToString();
                var url = "https://b2b.soilclinic.example/api/wiki/";
                var response = await url.AppendPathSegment("nutrients")
                                        .SetQueryParams(new { cropId = cropId })
                                        .GetStringAsync();
                var json = JsonConvert.DeserializeObject<List<Nutrient>>(response);
                // Loading continues after the toast. With no nutrients, every row gets an empty
                // baseline and the default order.
                if (json.Count == 0)
                {
                    UserDialogs.Instance.Toast(Translation.AppResources.BaselineNotFound);
                }
                foreach (var n in json)
                {
                    n.FormattedBaseline = n.Baseline.ToString();
                    if (n.MinBaseline != null)
                    {
                        // A range replaces the single value. MinBaseline 100 and Baseline 150 give
                        // "100 - 150".
                        n.FormattedBaseline = string.Format("{0} - {1}", n.MinBaseline, n.Baseline);
                    }
                }
                var list = new List<FertilizerPPM>();

                // Primary elements come first. Secondary elements are added only if they are not
                // listed already and are not empty, so each element gets one row.
                var elements = ppmList.Select(p => p.Element).Distinct().ToList();
                var sEle = ppmList.Select(p => p.SecondaryElement).Distinct();
                foreach (string ele in sEle)
                {
                    if (!elements.Contains(ele) && !string.IsNullOrEmpty(ele))
                    {
                        elements.Add(ele);
                    }
                }

                foreach (var element in elements)
                {
                    // Nullable Sum skips null values and returns 0 when nothing matches. Nitrogen
                    // at 100 as a primary element and 50 as a secondary one sums to 150.
                    var sum = ppmList.Where(p => p.Element == element).Sum(p => p.PPM);
                    var sum2 = ppmList.Where(p => p.SecondaryElement == element).Sum(p => p.SecondaryElementPPM);

                    sum = sum + sum2;
                    // `sum2` is reused to hold the scaled total. With `concentrationFactor` 3, 150 becomes
                    // 450.
                    sum2 = sum * concentrationFactor;
                    var n = json.FirstOrDefault(n1 => n1.Element.Equals(element));
                    var baseline = string.Empty;
                    // Elements with no matching nutrient keep an empty baseline and order 20 when
                    // sorted.
                    var order = 20;
                    if (n != null)
                    {
                        baseline = n.FormattedBaseline;
                        order = n.DisplayOrder;
                    }
                    list.Add(new FertilizerPPM()
                    { Element = element, Composition = sum2.Value, ElementBaseline = baseline, DisplayOrder = order });
                }


                // OrderBy keeps the element order for equal DisplayOrder values.
                totalNutrientListView.ItemsSource = list.OrderBy(n => n.DisplayOrder);
            }
            catch (Exception ex)
            {
                HandleException(ex, "Error");
            }
            finally
            {
                // Runs on success and on failure, so the loading indicator never stays on screen.
                UserDialogs.Instance.HideLoading();
            }
        }

        void OnDone(object sender, EventArgs e)
        {
            Navigation.PopToRootAsync();
        }
    }
}
