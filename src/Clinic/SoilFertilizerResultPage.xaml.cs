/*
 * Shows fertilizer dosage results for one crop, built from the soil readings and planting data
 * passed into the constructor. The constructor stores the inputs and queues GetRecommendedDosage
 * on the main thread. That method logs the inputs to analytics, then fetches the crop's nutrient
 * baselines, a pH absorption table and the crop's fertilizer solutions over HTTP, and fills the
 * labels and the result list. CalculateDensity is called from inside it once the recommended plant
 * count is known. The work runs inside one try block, so exceptions go to HandleException and the
 * finally block hides the loading dialog.
 */
namespace Solritra.Clinic {
    using Solritra.Common;
    using Flurl;
    using Flurl.Http;
    
    
    public partial class SoilFertilizerResultPage : Solritra.Common.BasePage {
        
        private string cropId;
        
        /// <summary>
        /// Raw pH text, which may be empty; it is parsed with decimal.Parse only where the code
        /// first checks that it is non-empty.
        /// </summary>
        private string strPH;
        
        /// <summary>
        /// Raw EC text; it is parsed only when non-empty, and the result drives the EC advice
        /// label.
        /// </summary>
        private string strEC;
        
        private string cropProduction;
        
        /// <summary>
        /// Each entry is updated in place with its baseline, difference, display order and
        /// absorption colour, and then the same list becomes the list view's source.
        /// </summary>
        private System.Collections.Generic.List<FertilizerPPM> ppmList;
        
        /// <summary>
        /// Only written to the analytics event; no calculation reads it.
        /// </summary>
        private decimal kgPerPack;
        
        /// <summary>
        /// Area in the user's chosen unit; it is divided by measurementUnit.Value before any
        /// scaling.
        /// </summary>
        private decimal plantArea;
        
        private decimal density1;
        
        private decimal density2;
        
        /// <summary>
        /// Value is the divisor in every area conversion, so a zero raises DivideByZeroException
        /// into the catch; Name is logged and shown beside the area.
        /// </summary>
        private SelectListItem measurementUnit;
        
        /// <summary>
        /// The user's own plant count; the per-plant dosage is multiplied by it.
        /// </summary>
        private int totalPlant;
        
        public SoilFertilizerResultPage(string cropId, string strPH, string strEC, System.Collections.Generic.List<FertilizerPPM> ppmList, decimal kgPerPack, SelectListItem measurementUnit, string cropProduction, decimal plantArea, decimal density1, decimal density2, int totalPlant) {
            this.InitializeComponent();
            this.Title = Solritra.Translation.AppResources.Result;
            this.cropId = cropId;
            this.strPH = strPH;
            this.strEC = strEC;
            this.ppmList = ppmList;
            this.kgPerPack = kgPerPack;
            this.measurementUnit = measurementUnit;
            this.cropProduction = cropProduction;
            this.plantArea = plantArea;
            this.density1 = density1;
            this.density2 = density2;
            this.totalPlant = totalPlant;
            this.ecResultStaticLabel.Text = string.Format("EC {0}:", Solritra.Translation.AppResources.Result);
            this.yourSiteLabel.Text = string.Format("{0} {1}", Solritra.Translation.AppResources.Your, Solritra.Translation.AppResources.Dosage);
            // In Malay the two words are swapped.
            if ((Config.Language == "ms")) {
                this.yourSiteLabel.Text = string.Format("{0} {1}", Solritra.Translation.AppResources.Dosage, Solritra.Translation.AppResources.Your);
            }
            // Deferred to the main thread so it runs after construction and can set labels; the
            // async lambda lets the awaited calls resume there.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => await this.GetRecommendedDosage());
        }
        
        /// <summary>
        /// Runs the result calculation in a fixed order: baseline fetch, density labels, pH table
        /// fetch, per-element dosage, EC advice, then fertilizer solutions. An early return when no
        /// "Size" baseline exists skips everything after it but still runs the finally block.
        /// </summary>
        private async System.Threading.Tasks.Task GetRecommendedDosage() {
            try {
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading(default(string), default(System.Nullable<Acr.UserDialogs.MaskType>));
                // Keys must be unique because Dictionary.Add throws on a repeat, so an element
                // named like one of the fixed keys below would end in the catch.
                System.Collections.Generic.Dictionary<string, string> logDictionary = new System.Collections.Generic.Dictionary<string, string>();
                foreach (FertilizerPPM element in this.ppmList) {
                    // A null PPM compares false against zero, so only positive readings are
                    // logged.
                    if (((element.PPM > 0) 
                                && element.PPM.HasValue)) {
                        logDictionary.Add(element.Element, element.PPM.ToString());
                    }
                }
                logDictionary.Add("PH", this.strPH);
                logDictionary.Add("EC", this.strEC);
                logDictionary.Add("KgPerPack", this.kgPerPack.ToString());
                logDictionary.Add("Measurement Unit", this.measurementUnit.Name);
                logDictionary.Add("cropProduction", this.cropProduction);
                logDictionary.Add("plantArea", this.plantArea.ToString());
                logDictionary.Add("density1", this.density1.ToString());
                logDictionary.Add("density2", this.density2.ToString());
                Microsoft.Azure.Mobile.Analytics.Analytics.TrackEvent("Compound Granular User Input", logDictionary);
                Flurl.Url baselineUrl = "https://b2b.soilapp.example".AppendPathSegment("/api/wiki/", false).AppendPathSegment("nutrients", false).SetQueryParams(new { cropId = this.cropId });
                string baselineResponse = await baselineUrl.GetStringAsync(default(System.Threading.CancellationToken), System.Net.Http.HttpCompletionOption.ResponseContentRead);
                System.Collections.Generic.List<Solritra.Model.Nutrient> baselineInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.List<Solritra.Model.Nutrient>>(baselineResponse);
                // An empty list only shows a toast; the lookup below then finds no "Size" entry
                // and returns.
                if ((baselineInfo.Count == 0)) {
                    Acr.UserDialogs.UserDialogs.Instance.Toast(Solritra.Translation.AppResources.BaselineNotFound, default(System.Nullable<System.TimeSpan>));
                }
                // The MinBaseline and Baseline of the "Size" entry are the two spacing sides that
                // are later shown as "a x b sqft".
                Solritra.Model.Nutrient baselineDensityNutrient = System.Linq.Enumerable.FirstOrDefault<Solritra.Model.Nutrient>(baselineInfo, (Solritra.Model.Nutrient n) => n.Element.Equals("Size"));
                if ((baselineDensityNutrient == default(Solritra.Model.Nutrient))) {
                    Acr.UserDialogs.UserDialogs.Instance.Toast(Solritra.Translation.AppResources.NoDensityInfoForThisCrop, default(System.Nullable<System.TimeSpan>));
                    return;
                }
                // The product of the two spacing sides; for example, 3 x 4 gives 12.
                decimal? basedensity = (baselineDensityNutrient.MinBaseline * baselineDensityNutrient.Baseline);
                decimal plantAreaSqft = this.plantArea / this.measurementUnit.Value;
                // For example, plantArea 2 with a unit Value of 1 gives 2, times 43560 gives
                // 87120, which at 12 per plant gives 7260 recommended plants below.
                plantAreaSqft *= 43560M;
                decimal? totalRecommendedPlant = (plantAreaSqft / basedensity);
                this.densityBaselineLabel.Text = string.Format("{0} {1} {2}: {3:F} {4}", Solritra.Translation.AppResources.Recommended, Solritra.Translation.AppResources.Total, Solritra.Translation.AppResources.Plant, totalRecommendedPlant, Solritra.Translation.AppResources.Plant);
                this.spacingLabel.Text = string.Format("{0} {1}: {2:F1} x {3:F1} sqft", Solritra.Translation.AppResources.Recommended, Solritra.Translation.AppResources.Spacing, baselineDensityNutrient.MinBaseline, baselineDensityNutrient.Baseline);
                this.CalculateDensity();
                // This table is not filtered by crop; its rows are matched by element name and pH
                // further down.
                Flurl.Url phUrl = "https://b2b.soilapp.example".AppendPathSegment("/api/wiki/element/", false).AppendPathSegment("ph", false);
                string phResponse = await phUrl.GetStringAsync(default(System.Threading.CancellationToken), System.Net.Http.HttpCompletionOption.ResponseContentRead);
                System.Collections.Generic.List<ElementPH> elementPhInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.List<ElementPH>>(phResponse);
                // Elements with no matching baseline nutrient are left unchanged but are still
                // listed.
                foreach (FertilizerPPM element in this.ppmList) {
                    Solritra.Model.Nutrient nutrient = System.Linq.Enumerable.FirstOrDefault<Solritra.Model.Nutrient>(baselineInfo, (Solritra.Model.Nutrient n) => n.Element.Equals(element.Element));
                    if ((nutrient != default(Solritra.Model.Nutrient))) {
                        decimal elementBaseline = nutrient.Baseline;
                        element.SecondaryElement = element.Element;
                        // For these four elements the baseline is scaled by the factor paired with
                        // the oxide label stored in SecondaryElement; other elements keep their
                        // own name and baseline.
                        if ((element.Element == "P")) {
                            element.SecondaryElement = "P₂O₅";
                            elementBaseline *= 2.29M;
                        }
                        else if ((element.Element == "K")) {
                            element.SecondaryElement = "K₂O";
                            elementBaseline *= 1.2M;
                        }
                        else if ((element.Element == "Mg")) {
                            element.SecondaryElement = "MgO";
                            elementBaseline *= 1.6581M;
                        }
                        else if ((element.Element == "Ca")) {
                            element.SecondaryElement = "CaO";
                            elementBaseline *= 1.3994M;
                        }
                        // Without a production figure the multiplier is 1; otherwise the text is
                        // divided by 1000, so "25000" gives 25. decimal.Parse throws on text it
                        // cannot read, and that lands in the catch.
                        decimal productionTonnes = decimal.One;
                        if (!string.IsNullOrEmpty(this.cropProduction)) {
                            productionTonnes = decimal.Parse(this.cropProduction);
                            productionTonnes /= 1000;
                        }
                        // Baseline × production ÷ unit Value × area gives the area total;
                        // CompositionSecondaryElement must have a value for the next step. For
                        // example, 10 × 1 ÷ 1 × 2 gives 20, a composition of 0.5 gives 10, and
                        // doubling gives 20.
                        elementBaseline = (((elementBaseline * productionTonnes) 
                                    / this.measurementUnit.Value) 
                                    * this.plantArea);
                        elementBaseline = (elementBaseline * element.CompositionSecondaryElement.Value);
                        elementBaseline *= 2;
                        // The total is turned into a per-plant amount using the recommended count
                        // and then scaled to the user's count: 20 ÷ 7260 × 7000 gives about 19.28.
                        elementBaseline = ((elementBaseline / totalRecommendedPlant.Value) 
                                    * this.totalPlant);
                        element.ElementBaseline = elementBaseline.ToString("0.00");
                        // Baseline minus reading, formatted with "0.##" so trailing zeros are
                        // dropped.
                        element.Differences = (elementBaseline - element.PPM.Value).ToString("0.##");
                        element.DisplayOrder = 1;
                        element.ShowAbsorptionRate = true;
                        System.Collections.Generic.IEnumerable<ElementPH> elementPHs = System.Linq.Enumerable.Where(elementPhInfo, p => (p.ElementName == element.Element));
                        // Without a pH the absorption column is hidden and the differences header
                        // spans three columns; this is reapplied for every matched element.
                        if (string.IsNullOrEmpty(this.strPH)) {
                            this.differencesSeparator.IsVisible = false;
                            this.absorptionRateHeader.IsVisible = false;
                            Xamarin.Forms.Grid.SetColumnSpan(this.differencesHeader, 3);
                            element.DisplayOrder = 3;
                            element.ShowAbsorptionRate = false;
                        }
                        else {
                            decimal reference = decimal.Parse(this.strPH);
                            // The pH is moved down to an even tenth to match the table: 6.5 gives
                            // 65, which is odd, so it becomes 6.4, while 6.4 and 7.0 stay as they
                            // are.
                            if ((((reference * 10) % 2) 
                                        != 0)) {
                                reference -= 0.1M;
                            }
                            // If no row has that pH, the absorption rate and colour stay unset.
                            ElementPH currentPH = System.Linq.Enumerable.FirstOrDefault(elementPHs, r => (r.PH == reference));
                            if ((currentPH != default(ElementPH))) {
                                element.AbsorptionRate = string.Format("{0:0.00}%", currentPH.AbsorptionRate);
                                // The bands are: up to 20 red, above 20 to 40 orange, above 40 to
                                // 60 yellow, above 60 to 80 lime, and above 80 green.
                                if ((currentPH.AbsorptionRate <= 20)) {
                                    element.BackgroundColor = "Red";
                                }
                                else if (((currentPH.AbsorptionRate > 20) 
                                            && (currentPH.AbsorptionRate <= 40))) {
                                    element.BackgroundColor = "#ff8000";
                                }
                                else if (((currentPH.AbsorptionRate > 40) 
                                            && (currentPH.AbsorptionRate <= 60))) {
                                    element.BackgroundColor = "Yellow";
                                }
                                else if (((currentPH.AbsorptionRate > 60) 
                                            && (currentPH.AbsorptionRate <= 80))) {
                                    element.BackgroundColor = "Lime";
                                }
                                else {
                                    element.BackgroundColor = "Green";
                                }
                            }
                        }
                    }
                }
                // Set after the loop so that the list shows the updated entries.
                this.resultListView.ItemsSource = this.ppmList;
                if (!string.IsNullOrEmpty(this.strEC)) {
                    decimal ec = decimal.Parse(this.strEC);
                    // At or below 0.8 the text reads "Moderate" and the soil test button is
                    // hidden.
                    if ((ec <= 0.8M)) {
                        this.soilTestButton.IsVisible = false;
                        this.ecResultLabel.Text = "Moderate";
                    }
                    else {
                        // The pH is optional. Without one, as with a pH of exactly 7, the EC text
                        // stays blank while the soil test button is still shown.
                        decimal? ph = string.IsNullOrEmpty(this.strPH) ? (decimal?)null : decimal.Parse(this.strPH);
                        this.soilTestButton.IsVisible = true;
                        // Below 7 one element group is named and above 7 another, each followed by
                        // the translated soil test advice.
                        if ((ph < 7)) {
                            this.ecResultLabel.Text = string.Format("N, P, S, B, Zn, Fe, Mn ,Mo {0} {1}", Solritra.Translation.AppResources.ElementsOver, Solritra.Translation.AppResources.SoilTest);
                        }
                        else if ((ph > 7)) {
                            this.ecResultLabel.Text = string.Format("K, Ca, Mg, Na {0} {1}", Solritra.Translation.AppResources.ElementsOver, Solritra.Translation.AppResources.SoilTest);
                        }
                    }
                }
                Flurl.Url solutionUrl = "https://b2b.soilapp.example".AppendPathSegment("/api/wiki/", false).AppendPathSegment("fertilizersolutions", false).SetQueryParams(new { cropId = this.cropId });
                string response = await solutionUrl.GetStringAsync(default(System.Threading.CancellationToken), System.Net.Http.HttpCompletionOption.ResponseContentRead);
                System.Collections.Generic.List<Solritra.Model.FertilizerSolution> fertilizerSolutions = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.List<Solritra.Model.FertilizerSolution>>(response);
                if ((fertilizerSolutions != null)) {
                    foreach (Solritra.Model.FertilizerSolution fertilizerSolution in fertilizerSolutions) {
                        // Here the area is only divided by the unit Value, without the 43560
                        // factor used earlier; for example, Baseline 0.5, plantArea 2 and Value 1
                        // give 1 kg.
                        plantAreaSqft = this.plantArea / this.measurementUnit.Value;
                        decimal value = (fertilizerSolution.Baseline * plantAreaSqft);
                        // Each solution appends one line ending in CRLF, with up to six decimals,
                        // in the order the service returned them.
                        this.fertilizerSolutionsLabel.Text += string.Format("{0:0.######}{1} x {2}\r\n", value, Solritra.Translation.AppResources.Kg, fertilizerSolution.FertilizerLabel);
                    }
                }
            }
            catch (System.Exception e) {
                // Exceptions from the requests, parsing or arithmetic are passed to the page's
                // handler with the title "Error".
                this.HandleException(e, "Error");
            }
            finally {
                // Also runs after the early return, closing the dialog opened at the start.
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
        }
        
        /// <summary>
        /// Builds the three "your" labels from translated words, adjusting word order and spacing
        /// per language, and then appends the input values. The language rewrites must come before
        /// the values are appended, because the Simplified Chinese branch strips every space and
        /// would otherwise also remove the spaces around the numbers.
        /// </summary>
        private void CalculateDensity() {
            this.yourAreaLabel.Text = string.Format("{0} {1}", Solritra.Translation.AppResources.Your, Solritra.Translation.AppResources.PlantingArea);
            this.yourDensityLabel.Text = string.Format("{0} {1}", Solritra.Translation.AppResources.Your, Solritra.Translation.AppResources.Spacing);
            this.yourTotalPlant.Text = string.Format("{0} {1} {2}", Solritra.Translation.AppResources.Your, Solritra.Translation.AppResources.Total, Solritra.Translation.AppResources.Plant);
            // Only English adds the plural "s"; Malay rebuilds all three labels with the
            // possessive word last.
            if ((Config.Language == "en")) {
                this.yourTotalPlant.Text += "s";
            }
            if ((Config.Language == "ms")) {
                this.yourAreaLabel.Text = string.Format("{0} {1}", Solritra.Translation.AppResources.PlantingArea, Solritra.Translation.AppResources.Your);
                this.yourDensityLabel.Text = string.Format("{0} {1}", Solritra.Translation.AppResources.Spacing, Solritra.Translation.AppResources.Your);
                this.yourTotalPlant.Text = string.Format("{0} {1} {2}", Solritra.Translation.AppResources.Total, Solritra.Translation.AppResources.Plant, Solritra.Translation.AppResources.Your);
            }
            if ((Config.Language == "zh-Hans")) {
                this.yourAreaLabel.Text = this.yourAreaLabel.Text.Replace(" ", string.Empty);
                this.yourDensityLabel.Text = this.yourDensityLabel.Text.Replace(" ", string.Empty);
                this.yourTotalPlant.Text = this.yourTotalPlant.Text.Replace(" ", string.Empty);
            }
            this.yourAreaLabel.Text += string.Format(": {0} {1}", this.plantArea, this.measurementUnit.Name);
            this.yourDensityLabel.Text += string.Format(": {0} x {1} sqft", this.density1, this.density2);
            this.yourTotalPlant.Text += string.Format(": {0} {1}", this.totalPlant, Solritra.Translation.AppResources.Plant);
        }
        
        /// <summary>
        /// Opens products of the soil test category, the same one the EC advice refers to.
        /// </summary>
        private async void OnSoilTest(object sender, System.EventArgs e) {
            await this.ShowProductByCategoryName(Solritra.Translation.AppResources.SoilTest);
        }
        
        private void OnBack(object sender, System.EventArgs e) {
            this.Navigation.PopAsync();
        }
        
        private void OnDone(object sender, System.EventArgs e) {
            // Returns to the root page, removing every page above it.
            this.Navigation.PopToRootAsync();
        }
    }
}
