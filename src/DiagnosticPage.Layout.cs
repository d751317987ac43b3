/*
 * Builds the form in code, wiring photo-cell taps to OnUpload and the submit button to OnSubmit.
 */
using Xamarin.Forms;
using Solritra.Common;
using AsNum.XFControls;

namespace Solritra
{
	public partial class DiagnosticPage : BasePage
	{
		private void InitializeComponent()
		{
			string Translate(string key)
			{
				return (string)new TranslateExtension { Text = key }.ProvideValue(null);
			}

			Style LookupStyle(string key)
			{
				object value;
				if (Resources.TryGetValue(key, out value))
					return value as Style;
				if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
					return value as Style;
				return null;
			}

			StackLayout CreatePhotoCell(string id, out Image image, out Label label)
			{
				image = new Image
				{
					WidthRequest = 100,
					HeightRequest = 120,
					Source = "noimage",
					Aspect = Aspect.AspectFill,
					InputTransparent = true
				};
				label = new Label { Text = Translate("AddPhoto"), HorizontalOptions = LayoutOptions.Center };

				var cell = new StackLayout { Padding = new Thickness(4), Spacing = 0, StyleId = id };
				var tap = new TapGestureRecognizer();
				tap.Tapped += OnUpload;
				cell.GestureRecognizers.Add(tap);
				cell.Children.Add(image);
				cell.Children.Add(label);
				return cell;
			}

			CustomPicker CreatePicker(string titleKey, string id, bool visible)
			{
				return new CustomPicker { Title = Translate(titleKey), HeightRequest = 40, IsVisible = visible, StyleId = id };
			}

			Entry CreateHiddenEntry(string placeholderKey)
			{
				return new Entry { Placeholder = Translate(placeholderKey), IsVisible = false };
			}

			StackLayout CreateElementRow(string symbol, out Entry entry, bool boundUnit)
			{
				entry = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand };
				var unit = new Label { VerticalTextAlignment = TextAlignment.Center };
				if (boundUnit)
					unit.SetBinding(Label.TextProperty, "Name");
				else
					unit.Text = "ppm";

				var row = new StackLayout { Orientation = StackOrientation.Horizontal };
				row.Children.Add(new Label { Text = symbol, WidthRequest = 40 });
				row.Children.Add(entry);
				row.Children.Add(unit);
				return row;
			}

			Title = Translate("FarmAdvisoryService");

			totalImageLabel = new Label();

			photoLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(0, 0, 0, 10),
				Spacing = 0
			};
			photoLayout.Children.Add(CreatePhotoCell("1", out image1, out imageLabel1));
			photoLayout.Children.Add(CreatePhotoCell("2", out image2, out imageLabel2));
			photoLayout.Children.Add(CreatePhotoCell("3", out image3, out imageLabel3));
			photoLayout.Children.Add(CreatePhotoCell("4", out image4, out imageLabel4));
			photoLayout.Children.Add(CreatePhotoCell("5", out image5, out imageLabel5));
			photoLayout.Children.Add(CreatePhotoCell("6", out image6, out imageLabel6));

			startDateEntry = new DatePicker { WidthRequest = 160, HorizontalOptions = LayoutOptions.EndAndExpand };

			farmingMethodPicker1 = CreatePicker("FarmingMethod", "1", true);
			farmingMethodPicker2 = CreatePicker("FarmingMethod", "2", false);
			farmingMethodPicker3 = CreatePicker("FarmingMethod", "3", false);
			farmingMethodPicker4 = CreatePicker("FarmingMethod", "4", false);
			farmingMethodEntry = CreateHiddenEntry("PleaseSpecify");
			farmingMethodLayout = new StackLayout
			{
				Children = { farmingMethodPicker1, farmingMethodPicker2, farmingMethodPicker3, farmingMethodPicker4, farmingMethodEntry }
			};

			phEntry = new Entry { Placeholder = "PH", HorizontalOptions = LayoutOptions.FillAndExpand };
			ecEntry = new Entry { Placeholder = "E.C", HorizontalOptions = LayoutOptions.FillAndExpand };
			farmConditionPicker1 = CreatePicker("NutrientTest", "1", true);
			farmConditionPicker2 = CreatePicker("FarmCondition", "2", false);

			concentrationFactorRadioGroup = new RadioGroup { HorizontalOptions = LayoutOptions.FillAndExpand };
			concentrationFactorRadioGroup.SetValue(RadioGroupBase.DisplayPathProperty, "Name");
			concentrationFactorRadioGroup.SetValue(RadioGroupBase.UnSelectedItemControlTemplateProperty,
				new ControlTemplate(CreateUnselectedRadioItem));
			concentrationFactorRadioGroup.SetValue(RadioGroupBase.SelectedItemControlTemplateProperty,
				new ControlTemplate(CreateSelectedRadioItem));

			chemicalElementLayout = new StackLayout { IsVisible = false };
			chemicalElementLayout.Children.Add(new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children =
				{
					new Label { Text = "Measurement Unit" },
					concentrationFactorRadioGroup
				}
			});
			chemicalElementLayout.Children.Add(CreateElementRow("N", out entryN, true));
			chemicalElementLayout.Children.Add(CreateElementRow("P", out entryP, true));
			chemicalElementLayout.Children.Add(CreateElementRow("K", out entryK, true));
			chemicalElementLayout.Children.Add(CreateElementRow("Ca", out entryCa, true));
			chemicalElementLayout.Children.Add(CreateElementRow("Mg", out entryMg, true));
			chemicalElementLayout.Children.Add(CreateElementRow("S", out entryS, true));
			chemicalElementLayout.Children.Add(CreateElementRow("B", out entryB, false));
			chemicalElementLayout.Children.Add(CreateElementRow("Fe", out entryFe, false));
			chemicalElementLayout.Children.Add(CreateElementRow("Mn", out entryMn, false));
			chemicalElementLayout.Children.Add(CreateElementRow("Zn", out entryZn, false));
			chemicalElementLayout.Children.Add(CreateElementRow("Cu", out entryCu, false));
			chemicalElementLayout.Children.Add(CreateElementRow("Mo", out entryMo, false));
			chemicalElementLayout.Children.Add(CreateElementRow("Cl", out entryCl, false));
			chemicalElementLayout.Children.Add(CreateElementRow("Na", out entryNa, false));

			farmConditionLayout = new StackLayout
			{
				Children =
				{
					new Label { Text = Translate("FarmCondition"), FontAttributes = FontAttributes.Bold },
					phEntry,
					new StackLayout
					{
						Orientation = StackOrientation.Horizontal,
						Children = { ecEntry, new Label { Text = "microSV" } }
					},
					farmConditionPicker1,
					farmConditionPicker2,
					chemicalElementLayout
				}
			};

			waterPicker1 = CreatePicker("Water", "1", true);
			waterPicker2 = CreatePicker("Water", "2", false);
			waterPicker3 = CreatePicker("Water", "3", false);
			waterPicker4 = CreatePicker("Water", "4", false);
			waterEntry = CreateHiddenEntry("PleaseSpecify");
			waterLayout = new StackLayout
			{
				Children = { waterPicker1, waterPicker2, waterPicker3, waterPicker4, waterEntry }
			};

			soilIndicationPicker1 = CreatePicker("SoilIndicator", "1", true);
			soilIndicationPicker2 = CreatePicker("SoilIndicator", "2", false);
			soilIndicationPicker3 = CreatePicker("SoilIndicator", "3", false);
			soilIndicationPicker4 = CreatePicker("SoilIndicator", "4", false);
			soilIndicatorEntry = CreateHiddenEntry("PleaseSpecify");
			soilIndicationLayout = new StackLayout
			{
				Children = { soilIndicationPicker1, soilIndicationPicker2, soilIndicationPicker3, soilIndicationPicker4, soilIndicatorEntry }
			};

			culturePracticePicker1 = CreatePicker("CulturePractice", "1", true);
			culturePracticePicker2 = CreatePicker("CulturePractice", "2", false);
			culturePracticePicker3 = CreatePicker("CulturePractice", "3", false);
			culturePracticePicker4 = CreatePicker("CulturePractice", "4", false);
			brandEntry = CreateHiddenEntry("Brand");
			culturePracticeEntry = CreateHiddenEntry("PleaseSpecify");
			datePicker = new DatePicker { IsVisible = false };
			culturePracticeLayout = new StackLayout
			{
				Children =
				{
					culturePracticePicker1, culturePracticePicker2, culturePracticePicker3, culturePracticePicker4,
					brandEntry, culturePracticeEntry, datePicker
				}
			};

			var submitButton = new CustomButton { Style = LookupStyle("SubmitButton"), Text = Translate("Submit") };
			submitButton.Clicked += OnSubmit;

			var formLayout = new StackLayout { Style = LookupStyle("PageStyle") };
			formLayout.Children.Add(totalImageLabel);
			formLayout.Children.Add(new ScrollView
			{
				Orientation = ScrollOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Content = photoLayout
			});
			formLayout.Children.Add(new BoxView { HeightRequest = 2, BackgroundColor = Color.Transparent });
			formLayout.Children.Add(new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children =
				{
					new Label
					{
						Text = Translate("ProblemStartDate"),
						HorizontalOptions = LayoutOptions.Start,
						VerticalOptions = LayoutOptions.Center
					},
					startDateEntry
				}
			});
			formLayout.Children.Add(farmingMethodLayout);
			formLayout.Children.Add(farmConditionLayout);
			formLayout.Children.Add(waterLayout);
			formLayout.Children.Add(soilIndicationLayout);
			formLayout.Children.Add(culturePracticeLayout);
			formLayout.Children.Add(submitButton);

			Content = new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(0),
				Spacing = 0,
				Children = { new ScrollView { Content = formLayout } }
			};
		}
	}
}
