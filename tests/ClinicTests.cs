/*
 * Tests of the Clinic and Knowledge Base features: spray calculators, the granular and
 * water-soluble fertiliser calculators, the foliage diagnosis walk, test-kit links and the
 * advisory request mail. Most tests log in, open the Clinic tab, pick a crop from a three-column
 * crop list and then fill in the page that crop opens. The helpers act on the UI thread through
 * Host.Run: Choose sets a radio group's item, Pick mimics a picker being opened and closed, and
 * Walk answers the diagnosis questions page by page. The calculations are checked through the
 * labels and bound list items the pages fill in.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using AsNum.XFControls;
using Newtonsoft.Json.Linq;
using PhoneHost;
using Plugin.Media;
using Rg.Plugins.Popup.Services;
using Solritra;
using Solritra.Clinic;
using Solritra.Common;
using Solritra.Model;
using Solritra.Translation;
using Xamarin.Forms;
using Xunit;

namespace Tests
{
    public class ClinicTests : AppTest
    {
        /// <summary>Starts the app signed in (the Clinic and KB tabs ask for the user) and opens the Clinic tab.</summary>
        ClinicPage OpenClinic()
        {
            LogIn();
            Start("en");
            Tap(WaitForPage<BuyPage>(), AppResources.Clinic);
            var clinic = WaitForPage<ClinicPage>();
            // BasePage.currentUser is set only after login, and the Clinic pages read it, so the
            // test waits for it before going on.
            Assert.True(Host.WaitFor(() => BasePage.currentUser != null));
            return clinic;
        }

        /// <summary>Clinic → the button → the crop list → the crop; gives the page the crop opens.</summary>
        T OpenForCrop<T>(string button, string crop = "Durian") where T : Page
        {
            // The crop list is a BuySubCategoryPage. Tapping the crop opens the page of type T
            // that belongs to the chosen button.
            Tap(OpenClinic(), button);
            TapCrop(WaitForPage<BuySubCategoryPage>(), crop);
            return WaitForPage<T>();
        }

        static void TapCrop(Page list, string crop) => TapCrop(Find<ListView>(list, "subCategoryListView"), crop);

        static void TapCrop(ListView view, string crop)
        {
            // The crop list loads asynchronously, so the test waits for its ItemsSource first.
            Assert.True(Host.WaitFor(() => Host.Run(() => view.ItemsSource) != null));
            Host.Run(() =>
            {
                // Each row holds up to three categories. The row containing the crop is found, and
                // its TapCommand is run with that category, as a tap on the matching column would
                // do.
                var row = ((IEnumerable)view.ItemsSource).Cast<ThreeColumnList<Category>.ModelPair>()
                    .First(p => new[] { p.Item1, p.Item2, p.Item3 }.Any(c => c.name == crop));
                row.TapCommand.Execute(new[] { row.Item1, row.Item2, row.Item3 }.First(c => c.name == crop));
            });
        }

        static void Choose(RadioGroupBase group, string name) =>
            Host.Run(() => group.SelectedItem = group.ItemsSource.Cast<SelectListItem>().First(i => i.Name == name));

        /// <summary>Picks an item and closes the picker, as the user does.</summary>
        static void Pick(Page page, string picker, string item) => Host.Run(() =>
        {
            var p = Find<Picker>(page, picker);
            // Fails with the picker's name when the picker is hidden, as a hidden picker cannot be
            // used.
            Assert.True(p.IsVisible, picker);
            // Focusing, choosing and unfocusing follow the sequence a real pick produces, so code
            // that reacts to the picker losing focus sees the choice. An item not in Items gives
            // index -1.
            p.SetValue(VisualElement.IsFocusedPropertyKey, true);
            p.SelectedIndex = p.Items.IndexOf(item);
            p.SetValue(VisualElement.IsFocusedPropertyKey, false);
        });

        /// <summary>Answers the foliage questions (Y/N), each on the page it opens; gives the last page.</summary>
        static Page Walk(Page page, string answers)
        {
            foreach (var answer in answers)
            {
                var before = page;
                // Y taps Yes and any other character taps No.
                Tap(page, answer == 'Y' ? AppResources.Yes : AppResources.No);
                // A question either opens a new page or shows the final answer on the same page.
                // The wait lasts at most two seconds, and its result is not checked, so page
                // becomes whatever is current afterwards.
                Host.WaitFor(() => Current != before || Host.Run(() => Find<StackLayout>(before, "finalAnswerLayout").IsVisible), TimeSpan.FromSeconds(2));
                page = Current;
            }
            return page;
        }

        static System.Collections.Generic.List<FertilizerPPM> Rows(Page page, string list)
        {
            var view = Find<ListView>(page, list);
            Assert.True(Host.WaitFor(() => Host.Run(() => view.ItemsSource) != null));
            // Returns the bound FertilizerPPM items rather than the cells, so the calculated
            // values can be read directly.
            return Host.Run(() => ((IEnumerable)view.ItemsSource).Cast<FertilizerPPM>().ToList());
        }

        [Fact]
        public void CropNutrientTopicShowsNutrientsInPairsWithoutBoron()
        {
            LogIn();
            Start("en");
            Tap(WaitForPage<BuyPage>(), AppResources.KnowledgeBase);
            var kb = WaitForPage<WikiSearchPage>();
            // Reads a private instance field of the search page by reflection on the UI thread.
            // The tab control and crop list are fields that cannot be found by name.
            T Field<T>(string name) => Host.Run(() => (T)kb.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(kb));
            // Segment 1 switches the knowledge base to its crop list.
            Host.Run(() => Field<CustomSegmentedControl>("tab").SelectedSegment = 1);
            TapCrop(Field<ListView>("cropListView"), "Durian");
            var topics = WaitForPage<WikiPage>();
            var list = Find<ListView>(topics, "categoryListView");
            Assert.True(Host.WaitFor(() => Host.Run(() => list.ItemsSource) != null));
            // Taps the topic whose WikiCategory Id is 3, finding its row index in the bound list.
            Host.Run(() => list.NotifyRowTapped(((IEnumerable)list.ItemsSource).Cast<WikiCategory>().ToList().FindIndex(w => w.Id == 3), null));

            var page = WaitForPage<NutrientPage>();
            var view = Find<ListView>(page, "nutrientListView");
            Assert.True(Host.WaitFor(() => Host.Run(() => view.ItemsSource) != null));
            // Nutrients come in pairs per row. Each half is formatted as element, baseline and
            // tile colour to compare the layout in one list.
            var tiles = Host.Run(() => ((IEnumerable)view.ItemsSource).Cast<TwoColumnList<Nutrient>.ModelPair>()
                .Select(r => $"{r.Item1.Element} {r.Item1.FormattedBaseline} {r.Item1.BackgroundColor} | {r.Item2.Element} {r.Item2.FormattedBaseline} {r.Item2.BackgroundColor}").ToList());
            // Boron is not among the tiles. The four colours repeat in the same order across the
            // eight tiles.
            Assert.Equal(new[]
            {
                "Size 30kg - 30kg #f05125 | N 10kg #7fbb42",
                "P 4kg #32a0da | K 12kg - 8kg #fdb813",
                "Ca 5kg #f05125 | Mg 3kg #7fbb42",
                "S 2kg #32a0da | Fe 0.5kg #fdb813"
            }, tiles);
            Assert.Equal("Durian " + AppResources.Nutrient, Host.Run(() => page.Title));
        }

        [Theory]
        [InlineData("16", "3", "1", "kg/HA", "0.33kg/ 16L")]
        [InlineData("", "5", "500", "ml/HA", "tank")]
        [InlineData("18", "0", "500", "ml/HA", "coverage")]
        [InlineData("18", "5", "a lot", "g/HA", "dose")]
        public void BasicSprayRateIsDoseOverTanksPerHectare(string tank, string tanks, string dose, string unit, string expected)
        {
            Tap(OpenClinic(), AppResources.Basic);
            var page = WaitForPage<SprayingGuideSimplePage>();
            Type(page, "tankSizeText", tank);
            Type(page, "tankWaterPerHectarText", tanks);
            Type(page, "labelDoseRateText", dose);
            Choose(Find<AsNum.XFControls.RadioButtonGroup>(page, "doseRateUnitRadioGroup"), unit);
            Tap(page, AppResources.Calculate);

            // Maps each error keyword to the alert the page raises. A null alert means expected is
            // the rate text itself.
            var alert = expected switch
            {
                "tank" => $"{AppResources.SprayTankSize} {AppResources.MustBeNumber}",
                "coverage" => $"{AppResources.SprayTankSize} / {AppResources.TankOfWater} {AppResources.MustBeNumber}",
                "dose" => $"{AppResources.LabelDoseRate} {AppResources.MustBeNumber}",
                _ => null
            };
            if (alert != null)
                WaitForAlert(alert);
            else
                Assert.Equal(expected, Text(page, "chemicalRateLabel"));
        }

        [Theory]
        [InlineData("1", "Acre", "10", "10", 436)]
        [InlineData("2", "Hectare", "2", "3", 35878)]
        [InlineData("1000", "SqM", "1", "1", 10766)]
        [InlineData("43560", "Sqft", "4", "5", 2178)]
        [InlineData(".", "Acre", "10", "10", 436)]        // an area still being typed counts as 1
        public void PlantCountIsAreaInSqftOverSpacing(string area, string unit, string side1, string side2, int plants)
        {
            var page = OpenForCrop<SoilFertilizerCalculatorPage>(AppResources.CompoundGranularFertilizer);
            // The Acre and Hectare options carry translated names, so they are looked up in
            // AppResources. The other units are matched as written.
            Choose(Find<AsNum.XFControls.RadioButtonGroup>(page, "measurementUnitRadioGroup"), unit == "Acre" ? AppResources.Acre : unit == "Hectare" ? AppResources.Hectare : unit);
            Type(page, "areaEntry", area);
            Type(page, "densityEntry1", side1);
            Type(page, "densityEntry2", side2);
            Assert.Equal($"{AppResources.Total}: {plants} {AppResources.Plant}", Text(page, "totalPlantLabel"));
        }

        [Theory]
        [InlineData("", "", "", "1", "3", "area")]
        [InlineData("", "", "1", "", "3", "density")]
        [InlineData("7", "1.5", "1", "2", "3", "ec")]
        public void CompoundGranularChecksItsInput(string ph, string ec, string area, string side1, string side2, string check)
        {
            var page = OpenForCrop<SoilFertilizerCalculatorPage>(AppResources.CompoundGranularFertilizer);
            Type(page, "phEntry", ph);
            Type(page, "ecEntry", ec);
            Type(page, "densityEntry1", side1);
            Type(page, "densityEntry2", side2);
            Type(page, "areaEntry", area);
            // Next and then Calculate are tapped even when the input is invalid. The checks stop
            // the flow at the matching alert.
            Tap(page, AppResources.Next);
            Tap(page, AppResources.Calculate);

            WaitForAlert(check == "area" ? $"{AppResources.PleaseEnter} {AppResources.PlantingArea}"
                : check == "density" ? $"{AppResources.PleaseEnter} {AppResources.PlantDensity}"
                : $"{AppResources.Invalid} {AppResources.Value}:\r\nEC: 1.5, PH: 7\r\n\r\n{AppResources.PleaseCheckYourDataAgain}");
            // After a failed check, the input layout stays visible and no result page opens.
            Assert.True(Host.Run(() => Find<StackLayout>(page, "mainLayout").IsVisible));
            Assert.IsType<SoilFertilizerCalculatorPage>(Current);
        }

        [Theory]
        [InlineData("7.1", "100.00%", "Green")]     // rounded down to 7.0
        [InlineData("6.0", "80.00%", "Lime")]
        [InlineData("5.5", "55.00%", "Yellow")]     // 5.4
        [InlineData("4.9", "40.00%", "#ff8000")]    // 4.8
        [InlineData("4.0", "20.00%", "Red")]
        [InlineData("9", "0%", "Red")]              // no row at this pH
        public void AbsorptionRateComesFromTheEvenTenthAtOrBelowThePh(string ph, string rate, string colour)
        {
            Page page = OpenForCrop<FoliageFertilizerPage>(AppResources.CropDiagnostic);
            Type(page, "phEntry", ph);
            Tap(page, AppResources.Next);
            page = Walk(page, "YYNY");   // Q1, Q2, Q3, Q4: nitrogen

            Assert.True(Host.WaitFor(() => Text(page, "absorptionRateValueLabel") == rate), Text(page, "absorptionRateValueLabel"));
            Assert.Equal($"{AppResources.YourCropLackOf}: {AppResources.NITROGEN}", Text(page, "answerLabel"));
            // The dictionary maps the test names to Color values, because "#ff8000" is not a Color
            // field and cannot be read by reflection.
            var colours = new System.Collections.Generic.Dictionary<string, Color> { ["Green"] = Color.Green, ["Lime"] = Color.Lime, ["Yellow"] = Color.Yellow, ["#ff8000"] = Color.FromHex("#ff8000"), ["Red"] = Color.Red };
            Assert.Equal(colours[colour], Host.Run(() => Find<Label>(page, "absorptionRateValueLabel").BackgroundColor));
        }

        [Fact]
        public void BasicSprayCalculatorGivesRatePerTank()
        {
            Tap(OpenClinic(), AppResources.Basic);
            var page = WaitForPage<SprayingGuideSimplePage>();

            Type(page, "tankSizeText", "18");
            Type(page, "tankWaterPerHectarText", "5");
            Type(page, "labelDoseRateText", "500");
            // With an 18 L tank, 5 tanks per hectare and 500 L/HA, each tank needs 500 / 5 = 100
            // L.
            Choose(Find<AsNum.XFControls.RadioButtonGroup>(page, "doseRateUnitRadioGroup"), "L/HA");
            Tap(page, AppResources.Calculate);
            Assert.Equal("100L/ 18L", Text(page, "chemicalRateLabel"));
            Assert.Equal("L/HA", Text(page, "labelDoseRateUnitLabel"));

            Tap(page, AppResources.CalculateAgain);
            // Calculate again shows the calculator layout again with the tank size cleared.
            Assert.True(Host.Run(() => Find<StackLayout>(page, "calculatorLayout").IsVisible && Find<Entry>(page, "tankSizeText").Text == ""));
        }

        [Fact]
        public void AdvancedSprayCalculatorGivesRatePerTank()
        {
            Tap(OpenClinic(), AppResources.Advanced);
            var page = WaitForPage<SprayGuideAdvancedPage>();
            // Types all five inputs and taps Calculate. Walking speed is the only value that
            // changes between runs.
            void Calculate(string walkingSpeed)
            {
                Type(page, "flowRateText", "2");
                Type(page, "walkingSpeedText", walkingSpeed);
                Type(page, "swagLengthText", "1.5");
                Type(page, "labelDoseRateText", "500");
                Type(page, "tankSizeText", "18");
                Tap(page, AppResources.Calculate);
            }

            Calculate("5");
            Assert.Equal("3.38ml/ 18.00L", Text(page, "chemicalRateLabel"));

            Tap(page, AppResources.CalculateAgain);
            Calculate("0");
            // A zero walking speed raises an alert naming that field.
            WaitForAlert($"{AppResources.WalkingSpeed} {AppResources.MustBeNumber}");
            // The other fields keep their values, so only flow rate and walking speed are retyped
            // before the second check.
            Type(page, "flowRateText", "0");
            Type(page, "walkingSpeedText", "5");
            Tap(page, AppResources.Calculate);
            WaitForAlert($"{AppResources.FlowRate} {AppResources.MustBeNumber}");
        }

        [Fact]
        public void CompoundGranularGivesDosageAgainstCropBaseline()
        {
            var page = OpenForCrop<SoilFertilizerCalculatorPage>(AppResources.CompoundGranularFertilizer);
            Type(page, "phEntry", "5.1");
            Type(page, "ecEntry", "1.2");
            Type(page, "areaEntry", "5");
            Type(page, "densityEntry1", "30");
            Type(page, "densityEntry2", "30");
            // 5 acres at 30 x 30 sqft spacing give 5 x 43560 / 900 = 242 plants. The count is
            // recalculated when the unit changes to hectares, then the unit goes back to acres.
            Assert.Equal($"{AppResources.Total}: 242 {AppResources.Plant}", Text(page, "totalPlantLabel"));
            Choose(Find<AsNum.XFControls.RadioButtonGroup>(page, "measurementUnitRadioGroup"), AppResources.Hectare);
            Assert.Equal($"{AppResources.Total}: 598 {AppResources.Plant}", Text(page, "totalPlantLabel"));
            Choose(Find<AsNum.XFControls.RadioButtonGroup>(page, "measurementUnitRadioGroup"), AppResources.Acre);
            Tap(page, AppResources.Next);
            Type(page, "cropProductionEntry", "20000");
            Type(page, "kgPerPackEntry", "50");
            Type(page, "nEntry", "15");
            Type(page, "pEntry", "15");
            Type(page, "kEntry", "15");
            Type(page, "caEntry", "10");
            Type(page, "mgEntry", "4");
            Tap(page, AppResources.Calculate);

            var result = WaitForPage<SoilFertilizerResultPage>();
            Assert.True(Host.WaitFor(() => !string.IsNullOrEmpty(Text(result, "fertilizerSolutionsLabel"))));
            // The 242 is formatted with F on the UI thread, so it uses the same culture as the
            // page.
            Assert.Equal($"{AppResources.Recommended} {AppResources.Total} {AppResources.Plant}: {Host.Run(() => $"{242m:F}")} {AppResources.Plant}", Text(result, "densityBaselineLabel"));
            Assert.Equal($"{AppResources.Recommended} {AppResources.Spacing}: 30.0 x 30.0 sqft", Text(result, "spacingLabel"));
            Assert.Equal("Your Total Plants: 242 Plant", Text(result, "yourTotalPlant"));
            // Each result row is formatted as element, baseline, difference, absorption rate and
            // colour, and the five rows are compared together.
            var rows = Rows(result, "resultListView").Select(r => $"{r.SecondaryElement} {r.ElementBaseline} {r.Differences} {r.AbsorptionRate} {r.BackgroundColor}");
            Assert.Equal(new[]
            {
                "N 2000.00 1992.5 45.00% Yellow",
                "P₂O₅ 1832.00 1824.5 30.00% #ff8000",
                "K₂O 2880.00 2872.5 50.00% Yellow",
                "CaO 1399.40 1394.4 35.00% #ff8000",
                "MgO 994.86 992.86 35.00% #ff8000"
            }, rows);
            Assert.Equal($"N, P, S, B, Zn, Fe, Mn ,Mo {AppResources.ElementsOver} {AppResources.SoilTest}", Text(result, "ecResultLabel"));
            // The fertiliser solutions are lines ending in CRLF: the number of kilograms, then the
            // product.
            Assert.Equal($"250{AppResources.Kg} x NPK 15-15-15\r\n12.5{AppResources.Kg} x Kieserite\r\n", Text(result, "fertilizerSolutionsLabel"));

            Tap(result, AppResources.CalculateAgain);
            WaitForPage<SoilFertilizerCalculatorPage>();
            Type(page, "phEntry", "");   // pH is optional, also with an EC over 0.8
            Tap(page, AppResources.Next);
            // With the EC still 1.2 and no pH, the result page still opens and shows the soil-test
            // button.
            Tap(page, AppResources.Calculate);
            result = WaitForPage<SoilFertilizerResultPage>();
            Assert.True(Host.WaitFor(() => !string.IsNullOrEmpty(Text(result, "fertilizerSolutionsLabel"))));
            Assert.True(Host.Run(() => Find<Button>(result, "soilTestButton").IsVisible));
            // Done returns to the Clinic page instead of the calculator.
            Tap(result, AppResources.Done);
            WaitForPage<ClinicPage>();
        }

        [Fact]
        public void WaterSolubleGivesGramsAndTotalsPerElement()
        {
            var page = OpenForCrop<SoillessAbSolutionPage>(AppResources.WaterSoluble);
            Type(page, "tankVolumeEntry", "100");
            void TypePpm(string list, int row, string ppm) => Host.Run(() =>
                ((ViewCell)Find<ListView>(page, list).TemplatedItems[row]).View.LogicalChildren.OfType<Entry>().First().Text = ppm);
            TypePpm("ppmListView1", 0, "150");   // calcium nitrate: Ca, and N
            TypePpm("ppmListView2", 0, "100");   // magnesium sulphate: Mg, and S
            TypePpm("ppmListView1", 1, "200");   // potassium nitrate, then cleared: left out
            TypePpm("ppmListView1", 1, "");

            // Only rows whose PPM is set count, which leaves out the row cleared above. The first
            // list's rows come before the second list's.
            var rows = Rows(page, "ppmListView1").Concat(Rows(page, "ppmListView2")).Where(r => r.PPM != null).ToList();
            Assert.Equal(new decimal?[] { 122.37m, 130m }, rows.Select(r => r.SecondaryElementPPM));
            Assert.Equal(new decimal?[] { 7894.74m, 10000m }, rows.Select(r => r.GramsNeeded));

            Tap(page, AppResources.Calculate);
            var result = WaitForPage<SoillessResultPage>();
            // The result totals each element over both products: element, amount to two places at
            // most, and baseline.
            Assert.Equal(new[] { "N 12237 10", "Ca 15000 5", "Mg 10000 3", "S 13000 2" },
                Rows(result, "totalNutrientListView").Select(r => $"{r.Element} {r.Composition:0.##} {r.ElementBaseline}"));
            Tap(result, AppResources.Done);
            WaitForPage<ClinicPage>();
        }

        [Theory]
        [InlineData("YYY", "PHOSPHORUS", "90.00%")]
        [InlineData("YNN", null, null)]
        [InlineData("NYNYNNY", "ZINC", "60.00%")]
        public void FoliageSymptomsLeadToTheLackingElement(string answers, string element, string rate)
        {
            Page page = OpenForCrop<FoliageFertilizerPage>(AppResources.CropDiagnostic);
            Type(page, "phEntry", "6.5");
            Tap(page, AppResources.Next);
            page = Walk(page, answers);

            // Waits until the final answer layout shows, because Walk does not check that it did.
            Assert.True(Host.WaitFor(() => Host.Run(() => Find<StackLayout>(page, "finalAnswerLayout").IsVisible)));
            if (element == null)
                Assert.Equal(AppResources.NoElementMatchingSymptom, Text(page, "answerDescriptionLabel"));
            else
            {
                Assert.Equal($"{AppResources.YourCropLackOf}: {AppResources.ResourceManager.GetString(element, AppResources.Culture)}", Text(page, "answerLabel"));
                Assert.Equal(rate, Text(page, "absorptionRateValueLabel"));
                // Of the elements here, only zinc has a description. For phosphorus the
                // description label stays null.
                Assert.Equal(element == "ZINC" ? AppResources.ZincSymptoms : null, Text(page, "answerDescriptionLabel"));
            }
            Tap(page, AppResources.Done);
            WaitForPage<ClinicPage>();
        }

        [Fact]
        public void TestKitsOpenTheirCategory()
        {
            var clinic = OpenClinic();
            Tap(clinic, AppResources.SoilTest);
            Assert.Equal("Soil test", WaitForPage<ProductListingPage>().Title);
            // Pops back to the Clinic page before opening the second test kit.
            Host.Run(() => clinic.Navigation.PopAsync());
            WaitForPage<ClinicPage>();
            Tap(clinic, AppResources.WaterTest);
            Assert.Equal("Water test", WaitForPage<ProductListingPage>().Title);
        }

        [Fact]
        public void AdvisoryRequestMailsTheForm()
        {
            // The photo is a temporary file with a few bytes written to it.
            // CrossMedia.PickFilePath makes the gallery pick return it.
            var photo = Path.GetTempFileName();
            File.WriteAllBytes(photo, new byte[] { 137, 80, 78, 71 });
            CrossMedia.PickFilePath = photo;
            var page = OpenForCrop<DiagnosticPage>(AppResources.FarmAdvisoryService);

            // Taps the first photo slot: the StackLayout with StyleId "1" that has a gesture
            // recognizer.
            TapOn(Descendants(Find<StackLayout>(page, "photoLayout")).OfType<StackLayout>().First(c => c.StyleId == "1" && c.GestureRecognizers.Any()));
            Assert.True(Host.WaitFor(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is ChoosePicturePopup));
            var popup = PopupNavigation.Instance.PopupStack.Last();
            TapOn((View)Descendants(popup).OfType<Label>().First(l => l.Text == AppResources.ChooseFromGallery).Parent);
            // Once the photo is chosen, the slot's label reads Edit and the chooser popup is
            // closed.
            Assert.True(Host.WaitFor(() => Text(page, "imageLabel1") == AppResources.Edit && !PopupNavigation.Instance.PopupStack.Contains(popup)));

            Host.Run(() => Find<DatePicker>(page, "startDateEntry").Date = new DateTime(2024, 3, 1));
            // Each picker is picked in order. The later pickers are expected to show once the
            // earlier ones are chosen, since Pick fails on a hidden picker.
            Pick(page, "waterPicker1", AppResources.Rain);
            Pick(page, "waterPicker2", AppResources.SelfMakePond);
            Pick(page, "waterPicker3", AppResources.ColorOfWater);
            Pick(page, "waterPicker4", AppResources.Other);
            Type(page, "waterEntry", "Muddy");
            Pick(page, "soilIndicationPicker1", AppResources.SoilColor);
            Pick(page, "soilIndicationPicker2", AppResources.Red);
            Pick(page, "soilIndicationPicker3", AppResources.Dark);
            Pick(page, "culturePracticePicker1", AppResources.Foliage);
            Pick(page, "culturePracticePicker2", AppResources.Other);
            Type(page, "culturePracticeEntry", "Neem oil");
            Tap(page, AppResources.Submit);

            WaitForAlert(AppResources.AdvisoryRequestSubmitted);
            WaitForPage<ClinicPage>();
            // Submitting stores exactly one message on the server. Its subject carries a case
            // number and the farmer's email.
            var mail = (JObject)State.Data["messages"].Single();
            Assert.Matches(@"^\[Case #\d{6}P1\d\d\] - Diagnostic request from farmer@example.com$", (string)mail["subject"]);
            Assert.Equal(new[] { "advisor1@clinic.example", "advisor2@clinic.example" }, mail["bcc"].Select(b => (string)b));
            var text = (string)mail["text"];
            // The mail body lists the profile, the crop and the start date, then the form's
            // sections. Unfilled fields stay empty, and the picked values are joined with " > ".
            Assert.StartsWith("Name: Ali\r\nEmail: farmer@example.com\r\nPhone: 0123456789\r\n\r\nCrop: Durian\r\nProblem start date: ", text);
            Assert.Contains("2024\r\nFarming Method: \r\nFarm Condition: \r\nPH: \r\nE.C: \r\n\r\n", text);
            Assert.Contains($"Water: {AppResources.Rain} > {AppResources.SelfMakePond} > {AppResources.ColorOfWater} > {AppResources.Other}\r\nMuddy\r\n", text);
            Assert.Contains($"Soil Condition: {AppResources.SoilColor} > {AppResources.Red} > {AppResources.Dark}\r\n\r\n", text);
            Assert.EndsWith($"Culture Practice: {AppResources.Foliage} > {AppResources.Other}\r\nNeem oil\r\n", text);
            // The mail is expected to carry exactly one attachment, named after the temporary
            // photo file.
            Assert.Equal("@1", (string)mail["attachment"]);
            Assert.Equal(Path.GetFileName(photo), (string)mail["attachments"].Single()["filename"]);
            // Clears the picked path so later tests do not pick this file.
            CrossMedia.PickFilePath = null;
        }
    }
}
