/*
 * Collects soil and crop inputs over two panels on one page and hands them to
 * SoilFertilizerResultPage. The constructor stores the crop, fills the labels and area-unit
 * choices, then chains each entry's return key to the next field. Density edits and unit changes
 * recompute a plant count, kept in the density, plantArea and totalPlant fields, which OnCalculate
 * later passes on. Done on the second density entry switches to the fertilizer panel. Done on the
 * Mg entry, or the calculate action, validates the inputs, turns pack weight and percentages into
 * five nutrient amounts and navigates on.
 */
using Acr.UserDialogs;
using AsNum.XFControls;
using System;
using System.Collections.Generic;
using Solritra.Clinic;
using Solritra.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ReturnType = Solritra.Common.ReturnType;

namespace Solritra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SoilFertilizerCalculatorPage : BasePage
    {
        /// <summary>
        /// Crop passed to the constructor; only its id is forwarded to the result page.
        /// </summary>
        Category selectedCrop;
        /// <summary>
        /// Product of density1 and density2, set by DensityTextChanged; Validate treats 0 as no
        /// density entered.
        /// </summary>
        decimal density;
        /// <summary>
        /// Parsed from densityEntry1 and densityEntry2; TryParse leaves 0 when the text is empty or
        /// not a number.
        /// </summary>
        decimal density1;
        decimal density2;

        /// <summary>
        /// Area used in the last plant count, in the selected unit, forwarded to the result page
        /// together with totalPlant.
        /// </summary>
        decimal plantArea;
        decimal totalPlant;

        public SoilFertilizerCalculatorPage(Category crop)
        {
            InitializeComponent();

            selectedCrop = crop;

            InitData();

            SetEntryReturnAction();
        }

        void InitData()
        {
            step2Label.Text = $"2. {Translation.AppResources.PleaseEnter} PH: ({Translation.AppResources.Optional})";
            step3Label.Text = $"3. {Translation.AppResources.PleaseEnter} EC: ({Translation.AppResources.Optional})";
            step4Label.Text = $"4. {Translation.AppResources.PlantingArea}:";
            step5Label.Text = $"5. {Translation.AppResources.PlantDensity}:";
            step6Label.Text = $"6. {Translation.AppResources.EstimatedCropsProduction}:";
            step7Label.Text = $"7. {Translation.AppResources.FertilizerInfo} ({Translation.AppResources.Optional}):";
            selectWeightLabel.Text = $"kg ({Translation.AppResources.PerPack})";

            // Acre has Value 1 and Sqft has 43560, so dividing an area by the selected Value
            // converts it to acres in CalculateTotalPlant.
            List<SelectListItem> lstMeasurementUnit = new List<SelectListItem>();
            var acreUnit = new SelectListItem() { Value = (1m), Name = Translation.AppResources.Acre };
            lstMeasurementUnit.Add(acreUnit);
            lstMeasurementUnit.Add(new SelectListItem() { Value = (.4047m), Name = Translation.AppResources.Hectare });
            lstMeasurementUnit.Add(new SelectListItem() { Value = (4046m), Name = "SqM" });
            lstMeasurementUnit.Add(new SelectListItem() { Value = (43560m), Name = "Sqft" });
            measurementUnitRadioGroup.ItemsSource = lstMeasurementUnit;
            measurementUnitRadioGroup.SelectedItem = acreUnit;
            // The handler is attached after the default selection is set, so that first assignment
            // does not trigger a recalculation.
            measurementUnitRadioGroup.PropertyChanged += OnRadioGroupPropertyChanged;

            var selectedMeasurementUnit = measurementUnitRadioGroup.SelectedItem as SelectListItem;
            // Same label text the handler rebuilds whenever the unit changes.
            cropProductionUnitLabel.Text = $"{Translation.AppResources.Kg}/{selectedMeasurementUnit.Name}";
        }

        /// <summary>
        /// Chains return keys through the fields in display order: pH, EC, area, then both density
        /// entries, where Done moves to the fertilizer panel without validating. A second chain
        /// runs crop production, pack weight, then N, P, K, Ca and Mg, and Done on Mg starts the
        /// calculation.
        /// </summary>
        void SetEntryReturnAction()
        {
            phEntry.ReturnType = ReturnType.Next;
            phEntry.Completed += (object sender, EventArgs e) =>
            {
                ecEntry.Focus();
            };

            ecEntry.ReturnType = ReturnType.Next;
            ecEntry.Completed += (object sender, EventArgs e) =>
            {
                areaEntry.Focus();
            };

            areaEntry.ReturnType = ReturnType.Next;
            areaEntry.Completed += (object sender, EventArgs e) =>
            {
                densityEntry1.Focus();
            };

            densityEntry1.ReturnType = ReturnType.Next;
            densityEntry1.Completed += (object sender, EventArgs e) =>
            {
                densityEntry2.Focus();
            };

            densityEntry2.ReturnType = ReturnType.Done;
            densityEntry2.Completed += (object sender, EventArgs e) =>
            {
                OnNext(sender, e);
            };

            cropProductionEntry.ReturnType = ReturnType.Next;
            cropProductionEntry.Completed += (object sender, EventArgs e) =>
            {
                kgPerPackEntry.Focus();
            };

            kgPerPackEntry.ReturnType = ReturnType.Next;
            kgPerPackEntry.Completed += (object sender, EventArgs e) =>
            {
                nEntry.Focus();
            };

            nEntry.ReturnType = ReturnType.Next;
            nEntry.Completed += (object sender, EventArgs e) =>
            {
                pEntry.Focus();
            };

            pEntry.ReturnType = ReturnType.Next;
            pEntry.Completed += (object sender, EventArgs e) =>
            {
                kEntry.Focus();
            };

            kEntry.ReturnType = ReturnType.Next;
            kEntry.Completed += (object sender, EventArgs e) =>
            {
                caEntry.Focus();
            };

            caEntry.ReturnType = ReturnType.Next;
            caEntry.Completed += (object sender, EventArgs e) =>
            {
                mgEntry.Focus();
            };

            mgEntry.ReturnType = ReturnType.Done;
            mgEntry.Completed += (object sender, EventArgs e) =>
            {
                OnCalculate(sender, e);
            };
        }

        /// <summary>
        /// Reacts only to SelectedItem changes. A new unit relabels the production unit and reruns
        /// the density handler, whose null arguments are unused, so the plant count is recomputed
        /// for the new unit; any exception is reported through HandleException.
        /// </summary>
        private void OnRadioGroupPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("SelectedItem"))
            {
                try
                {
                    var radioButtonGroup = sender as AsNum.XFControls.RadioButtonGroup;
                    if (radioButtonGroup.SelectedItem != null)
                    {
                        var selectedMeasurementUnit = radioButtonGroup.SelectedItem as SelectListItem;

                        cropProductionUnitLabel.Text = $"{Translation.AppResources.Kg}/{selectedMeasurementUnit.Name}";
                        DensityTextChanged(null, null);
                    }
                }
                catch (Exception ex)
                {
                    HandleException(ex, "Error");
                }
            }
        }

        void DensityTextChanged(object sender, TextChangedEventArgs e)
        {
            decimal.TryParse(densityEntry1.Text, out density1);
            decimal.TryParse(densityEntry2.Text, out density2);
            // For example, entries of 3 and 4 give a density of 12.
            density = density1 * density2;

            // Skipping here avoids a division by zero in CalculateTotalPlant. It also leaves plantArea
            // and totalPlant at their last computed values.
            if (density == 0)
            {
                return;
            }

            CalculateTotalPlant();
        }

        /// <summary>
        /// Switches to the fertilizer panel; ShowFirstPage does the reverse.
        /// </summary>
        void OnNext(object sender, EventArgs e)
        {
            mainLayout.IsVisible = false;
            nextLayout.IsVisible = true;
        }

        /// <summary>
        /// Validates, builds the nutrient list and opens the result page. On failed validation it
        /// returns to the first panel, after Validate has shown its alert.
        /// </summary>
        void OnCalculate(object sender, EventArgs e)
        {
            try
            {
                if (!Validate())
                {
                    OnBack(null, null);
                    return;
                }

                List<FertilizerPPM> ppmList = new List<FertilizerPPM>();

                decimal kgPerPack;
                // The pack weight is optional. Without it, every N, P, K, Ca and Mg amount becomes 0.
                kgPerPack = decimal.TryParse(kgPerPackEntry.Text, out kgPerPack) ? kgPerPack : 0;
                decimal value;

                // Each nutrient amount is the pack weight times the entered percentage over 100: a
                // 50 kg pack with 20 entered for N gives 10. An empty or non-numeric percentage
                // gives 0.
                var fertilizerNpkN = new FertilizerPPM()
                {
                    Element = "N",
                    SecondaryElement = Translation.AppResources.NITROGEN,
                    CompositionSecondaryElement = 1,
                    PPM = decimal.TryParse(nEntry.Text, out value) ? kgPerPack * value / 100 : 0,
                };

                var fertilizerNpkP = new FertilizerPPM()
                {
                    Element = "P",
                    SecondaryElement = "P₂O₅",
                    CompositionSecondaryElement = 1,
                    PPM = decimal.TryParse(pEntry.Text, out value) ? kgPerPack * value / 100 : 0,
                };

                var fertilizerNpkK = new FertilizerPPM()
                {
                    Element = "K",
                    SecondaryElement = "K₂O",
                    CompositionSecondaryElement = 1,
                    PPM = decimal.TryParse(kEntry.Text, out value) ? kgPerPack * value / 100 : 0,
                };

                var fertilizerNpkCa = new FertilizerPPM()
                {
                    Element = "Ca",
                    SecondaryElement = Translation.AppResources.CALCIUM,
                    CompositionSecondaryElement = 1,
                    PPM = decimal.TryParse(caEntry.Text, out value) ? kgPerPack * value / 100 : 0,
                };

                var fertilizerNpkMg = new FertilizerPPM()
                {
                    Element = "Mg",
                    SecondaryElement = Translation.AppResources.MAGNESIUM,
                    CompositionSecondaryElement = 1,
                    PPM = decimal.TryParse(mgEntry.Text, out value) ? kgPerPack * value / 100 : 0,
                };

                ppmList.Add(fertilizerNpkN);
                ppmList.Add(fertilizerNpkP);
                ppmList.Add(fertilizerNpkK);
                ppmList.Add(fertilizerNpkCa);
                ppmList.Add(fertilizerNpkMg);

                // Resetting to the first panel before pushing means a return from the result page
                // shows the first panel.
                ShowFirstPage();
                // pH, EC and crop production are passed as raw text. The int cast drops the
                // fraction of totalPlant, while the on-page label rounds it.
                Navigation.PushAsync(new SoilFertilizerResultPage(selectedCrop.id.ToString(), phEntry.Text, ecEntry.Text, ppmList, kgPerPack, measurementUnitRadioGroup.SelectedItem as SelectListItem, cropProductionEntry.Text, plantArea, density1, density2, (int)totalPlant));
            }
            catch (Exception ex)
            {
                HandleException(ex, "Error");
            }
            finally
            {
                // Runs on success, failure or early return, so any loading indicator is dismissed.
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, each showing an alert without waiting
        /// for it to close. The density check reads the field from the last density edit, not the
        /// current entry text.
        /// </summary>
        bool Validate()
        {
            if (string.IsNullOrEmpty(areaEntry.Text))
            {
                DisplayAlert("", $"{Translation.AppResources.PleaseEnter} {Translation.AppResources.PlantingArea}", "OK");
                return false;
            }

            if (density == 0)
            {
                DisplayAlert("", $"{Translation.AppResources.PleaseEnter} {Translation.AppResources.PlantDensity}", "OK");
                return false;
            }

            if (string.IsNullOrEmpty(cropProductionEntry.Text))
            {
                DisplayAlert("", $"{Translation.AppResources.PleaseEnter} {Translation.AppResources.EstimatedCropsProduction}", "OK");
                return false;
            }

            // EC and pH are optional and are only cross-checked when both are given. An EC above
            // 0.8 together with a pH of exactly 7 is rejected as an implausible pair.
            if (!string.IsNullOrEmpty(ecEntry.Text))
            {
                // decimal.Parse throws on text that is not a number; the exception reaches the
                // catch in OnCalculate and HandleException.
                var ec = decimal.Parse(ecEntry.Text);
                if (ec > 0.8m)
                {
                    // With an empty pH, ph is null and the comparison with 7 is false, so the pair
                    // passes. For example, EC 1.2 with pH 7 fails, while EC 0.8 with pH 7 passes.
                    var ph = string.IsNullOrEmpty(phEntry.Text) ? (decimal?)null : decimal.Parse(phEntry.Text);
                    if (ph == 7)
                    {
                        DisplayAlert("", $"{Translation.AppResources.Invalid} {Translation.AppResources.Value}:\r\nEC: {ec}, PH: {ph}\r\n\r\n{Translation.AppResources.PleaseCheckYourDataAgain}", "OK");
                        ShowFirstPage();
                        return false;
                    }
                }
            }

            return true;
        }

        void OnBack(object sender, EventArgs e)
        {
            ShowFirstPage();
        }

        /// <summary>
        /// Shows the input panel and hides the fertilizer panel.
        /// </summary>
        void ShowFirstPage()
        {
            mainLayout.IsVisible = true;
            nextLayout.IsVisible = false;
        }

        /// <summary>
        /// Converts the area to acres by dividing by the unit's Value, to square feet by
        /// multiplying by 43560, then divides by density. For example, 2 acres with density 12
        /// gives 2 / 1 * 43560 / 12 = 7260 plants. The only caller returns early when density is 0.
        /// </summary>
        void CalculateTotalPlant()
        {
            // An empty area field, or one not yet a number (such as "."), counts as 1 of the
            // selected unit, so a plant count can still be shown while the field is being edited.
            plantArea = 1;
            if (!string.IsNullOrEmpty(areaEntry.Text))
            {
                plantArea = decimal.TryParse(areaEntry.Text, out var area) ? area : 1;
            }

            var selectedMeasurementUnit = measurementUnitRadioGroup.SelectedItem as SelectListItem;
            var value = plantArea / selectedMeasurementUnit.Value;
            value = value * 43560;

            totalPlant = value / density;

            // The 0 format rounds to a whole plant count for display only; totalPlant keeps its
            // fraction.
            totalPlantLabel.Text = $"{Translation.AppResources.Total}: {totalPlant:0} {Translation.AppResources.Plant}";
        }
    }
}
