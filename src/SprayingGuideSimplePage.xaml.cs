/*
 * A Xamarin.Forms page that works out how much chemical goes into one spray tank from three typed
 * numbers and a chosen dose-rate unit. The constructor fills the unit radio group and subscribes
 * to its changes, so the unit label next to the dose field follows the selection. Submitting
 * parses the three fields and shows an alert at the first bad value, then writes the result and
 * swaps the calculator layout for the result layout. Reset swaps the layouts back and clears the
 * inputs.
 */
using AsNum.XFControls;
using System;
using System.Collections.Generic;
using Solritra.Common;
using Solritra.Translation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Solritra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SprayingGuideSimplePage : ContentPage
    {
        public SprayingGuideSimplePage()
        {
            InitializeComponent();

            var groups = new List<SelectListItem>();
            // This item is kept in a variable so it can be preselected and its Name shown as the
            // starting unit label.
            var mlhaUnit = new SelectListItem() { Value = 1, Name = "ml/HA", Description = "ml" };
            groups.Add(mlhaUnit);
            groups.Add(new SelectListItem() { Value = 1000, Name = "L/HA", Description = "L" });
            groups.Add(new SelectListItem() { Value = 1, Name = "g/HA", Description = "g" });
            groups.Add(new SelectListItem() { Value = 1000, Name = "kg/HA", Description = "kg" });

            doseRateUnitRadioGroup.ItemsSource = groups;
            doseRateUnitRadioGroup.SelectedItem = mlhaUnit;
            doseRateUnitRadioGroup.PropertyChanged += OnRadioGroupPropertyChanged;

            labelDoseRateUnitLabel.Text = mlhaUnit.Name;
        }

        private void OnSubmit(object sender, EventArgs e)
        {
            Calculate();
        }

        private void OnReset(object sender, EventArgs e)
        {
            calculatorLayout.IsVisible = true;
            resultLayout.IsVisible = false;
            tankSizeText.Text = "";
            tankWaterPerHectarText.Text = "";
            labelDoseRateText.Text = "";
        }

        private void Calculate()
        {
            decimal sprayTankSize;
            decimal waterPerTank;
            decimal labelDoseRate;

            if (!decimal.TryParse(tankSizeText.Text, out sprayTankSize))
            {
                DisplayAlert("", $"{AppResources.SprayTankSize} {AppResources.MustBeNumber}", "OK");
                return;
            }
            if (!decimal.TryParse(tankWaterPerHectarText.Text, out waterPerTank))
            {
                DisplayAlert("", $"{AppResources.TankOfWater} {AppResources.MustBeNumber}", "OK");
                return;
            }
            if (!decimal.TryParse(labelDoseRateText.Text, out labelDoseRate))
            {
                DisplayAlert("", $"{AppResources.LabelDoseRate} {AppResources.MustBeNumber}", "OK");
                return;
            }

            var sprayTankCoverage = sprayTankSize * waterPerTank;
            if (sprayTankCoverage == 0)
            {
                DisplayAlert("", $"{AppResources.SprayTankSize} / {AppResources.TankOfWater} {AppResources.MustBeNumber}", "OK");
                return;
            }
            // The tank size cancels out, leaving dose rate divided by water per hectare; for
            // example, 500 ml/HA at 100 L/HA in a 200 L tank gives 500*200/(200*100) = 5.
            var chemicalUseRate = (labelDoseRate * sprayTankSize) / sprayTankCoverage;

            // The result uses at most two decimals and the selected unit's Description, so the
            // example gives "5ml/ 200L".
            chemicalRateLabel.Text = $"{chemicalUseRate:0.##}{((SelectListItem)doseRateUnitRadioGroup.SelectedItem).Description}/ {sprayTankSize:0.##}L";

            calculatorLayout.IsVisible = false;
            resultLayout.IsVisible = true;
        }

        /// <summary>
        /// Builds one message line for each field that is blank after trimming and shows them all
        /// in a single alert; returns true only when all three fields have text.
        /// </summary>
        bool validated()
        {
            string msg = string.Empty;
            if (tankSizeText.Text.Trim().Length == 0)
            {
                msg += $"{AppResources.PleaseEnter} {AppResources.SprayTankSize}\r\n";
            }

            if (tankWaterPerHectarText.Text.Trim().Length == 0)
            {
                msg += $"{AppResources.PleaseEnter} {AppResources.TankOfWater}\r\n";
            }

            if (labelDoseRateText.Text.Trim().Length == 0)
            {
                msg += $"{AppResources.PleaseEnter} {AppResources.LabelDoseRate}\r\n";
            }

            if (!string.IsNullOrEmpty(msg))
            {
                DisplayAlert("", msg, "OK");
            }

            return string.IsNullOrEmpty(msg);
        }

        private void OnRadioGroupPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other property changes on the radio group are ignored.
            if (e.PropertyName.Equals("SelectedItem"))
            {
                try
                {
                    var rbg = sender as AsNum.XFControls.RadioButtonGroup;

                    // A cleared selection leaves the previous unit text in place.
                    if (rbg.SelectedItem != null)
                    {
                        var selected = (SelectListItem)rbg.SelectedItem;
                        labelDoseRateUnitLabel.Text = $"{selected.Name}";
                    }
                }
                catch (Exception error)
                {
                    // Any failure while reading the selection, such as a failed cast, is shown to
                    // the user instead of being thrown.
                    DisplayAlert("", error.Message, "OK");
                }
            }
        }
    }
}
