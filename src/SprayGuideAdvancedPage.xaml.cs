using AsNum.XFControls;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Solritra.Translation;

namespace Solritra
{
	public partial class SprayGuideAdvancedPage : ContentPage
	{
		public SprayGuideAdvancedPage()
		{
			InitializeComponent();

			var selectItems = new List<SelectListItem>();

			var itemMl = new SelectListItem { Value = 1m, Name = "ml/HA", Description = "ml"};
			selectItems.Add(itemMl);
			selectItems.Add(new SelectListItem { Value = 1000m, Name = "L/HA", Description = "L"});
			selectItems.Add(new SelectListItem { Value = 1m, Name = "g/HA", Description = "g"});
			selectItems.Add(new SelectListItem { Value = 1000m, Name = "kg/HA", Description = "kg"});
		
			doseRateUnitRadioGroup.ItemsSource = selectItems;
			doseRateUnitRadioGroup.SelectedItem = itemMl;
			// The handler is attached after the initial selection, so that selection does not
			// reach it. That is why the unit label is set directly below.
			doseRateUnitRadioGroup.PropertyChanged += OnRadioGroupPropertyChanged;

			labelDoseRateUnitLabel.Text = itemMl.Name;
		}

		void OnSubmit(System.Object sender, System.EventArgs e)
		{
			Calculate();
		}

		void OnReset(System.Object sender, System.EventArgs e)
		{
			// The unit selection is left as it was, so the next calculation reuses it.
			calculatorLayout.IsVisible = true;
			resultLayout.IsVisible = false;

			flowRateText.Text = "";
			walkingSpeedText.Text = "";
			swagLengthText.Text = "";
			labelDoseRateText.Text = "";
			tankSizeText.Text = "";
		}

		private void Calculate(){
			Decimal flowRate;
			// Fields are checked in order and only the first unparsable one is reported. Empty
			// text also fails here, and so does a zero flow rate, speed or swag length, which the
			// division below cannot take. Parsing uses the current culture's decimal separator.
			if (!Decimal.TryParse(flowRateText.Text, out flowRate) || flowRate == 0) {
				DisplayAlert("", $"{AppResources.FlowRate} {AppResources.MustBeNumber}", "OK");
				return;
			}
			Decimal walkingSpeed;
			if (!Decimal.TryParse(walkingSpeedText.Text, out walkingSpeed) || walkingSpeed == 0) {
				DisplayAlert("", $"{AppResources.WalkingSpeed} {AppResources.MustBeNumber}", "OK");
				return;
			}
			Decimal swagLength;
			if (!Decimal.TryParse(swagLengthText.Text, out swagLength) || swagLength == 0) {
				DisplayAlert("", $"{AppResources.SwagLength} {AppResources.MustBeNumber}", "OK");
				return;
			}
			Decimal labelDoseRate;
			if (!Decimal.TryParse(labelDoseRateText.Text, out labelDoseRate)) {
				DisplayAlert("", $"{AppResources.LabelDoseRate} {AppResources.MustBeNumber}", "OK");
				return;
			}
			Decimal tankSize;
			if (!Decimal.TryParse(tankSizeText.Text, out tankSize)) {
				DisplayAlert("", $"{AppResources.SprayTankSize} {AppResources.MustBeNumber}", "OK");
				return;
			}
          
			/*
			 Litres per hectare – (Flow rate in l/min) divided by (walking speed in m/min) multiplied by (swag length x 10,000)

			ChemicalUse = FlowRate / (WalkingSpeed * SwagLength * 0.0001)

            1ha = 10,000m²

			 Chemical rate in l per 500l or kg per 500kl - Tank size multiplied by label rate divided by litres per hectare

			 ChemicalRate = LabelDoseRate * TankSize / ChemicalUse
			*/

			var chemicalUse = flowRate * 10000 / ( walkingSpeed * swagLength );
			// chemicalUse is litres per hectare: flow × 10,000 m² ÷ (speed × width). For example,
			// 2 L/min at 5 m/min over 1.5 m gives 20000 / 7.5 ≈ 2666.67 L/ha. Then a 500 ml/ha
			// dose in an 18 L tank gives 500 × 18 / 2666.67 ≈ 3.38 ml per tank. A zero speed,
			// width or flow rate is turned away above, as decimal division by it would throw.
			var chemicalRate = labelDoseRate * tankSize / chemicalUse;

			// The result stays in the unit the dose was entered in; only the selected item's
			// Description is appended. The cast requires every item in ItemsSource to be a
			// SelectListItem.
			chemicalRateLabel.Text = $"{chemicalRate:0.00}{((SelectListItem)doseRateUnitRadioGroup.SelectedItem).Description}/ {tankSize:0.00}L";

			calculatorLayout.IsVisible = false;
			resultLayout.IsVisible = true;
		}

		private bool validated(){
			var messageText = string.Empty;

			if(flowRateText.Text.Trim().Length == 0){
				messageText +=  $"{AppResources.PleaseEnter} {AppResources.FlowRate}\r\n";
			}
			if(walkingSpeedText.Text.Trim().Length == 0){
			   messageText +=  $"{AppResources.PleaseEnter} {AppResources.WalkingSpeed}\r\n";
			}
			if(swagLengthText.Text.Trim().Length == 0){
			   messageText += $"{AppResources.PleaseEnter} {AppResources.SwagLength}\r\n";
			}
			if(labelDoseRateText.Text.Trim().Length == 0){
			   messageText += $"{AppResources.PleaseEnter} {AppResources.LabelDoseRate}\r\n";
			}
			if(tankSizeText.Text.Trim().Length == 0){
			   messageText += $"{AppResources.PleaseEnter} {AppResources.SprayTankSize}\r\n";
			}

			if (!string.IsNullOrEmpty(messageText))
			{
				DisplayAlert("", messageText, "OK");
			}

			return string.IsNullOrEmpty(messageText);
		}

		private void OnRadioGroupPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Other property changes on the group are ignored; only a new selection updates the
			// unit label.
			if (e.PropertyName.Equals("SelectedItem"))
			{
				try
				{
					var radioGroup = sender as AsNum.XFControls.RadioButtonGroup;
					// ItemsSource have been loaded
					if (radioGroup.SelectedItem != null)
					{
						var selectedItem = (SelectListItem)radioGroup.SelectedItem;
						labelDoseRateUnitLabel.Text = $"{selectedItem.Name}";
					}
				}
				catch (Exception ex)
				{
					DisplayAlert("", ex.Message, "OK");
				}
			}
		}
	}
}
