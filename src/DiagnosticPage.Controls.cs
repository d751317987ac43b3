/*
 * Keeps the diagnostic form's control references and the choices made on it, and binds those
 * references to the loaded markup. __InitComponentRuntime first builds the page from its XAML and
 * then fetches each named element into its field, so every control field stays null until that
 * method has run and must not be touched earlier. The other fields hold the form's progress: the
 * chosen crop, the deepest level reached in each picker section, the photos attached per slot, the
 * selected image id and the measurement unit. Two static factories return fixed-width
 * ContentPresenters for radio items.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Solritra.Common;

namespace Solritra {
	public partial class DiagnosticPage: global::Solritra.Common.BasePage {
		// The form's controls, created by InitializeComponent (DiagnosticPage.Layout.cs).
		Label totalImageLabel, imageLabel1, imageLabel2, imageLabel3, imageLabel4, imageLabel5, imageLabel6;
		/// <summary>
		/// One StackLayout for the photos and one for each form section; the section names share
		/// the prefixes of the pickers and entries.
		/// </summary>
		StackLayout photoLayout, farmingMethodLayout, farmConditionLayout, chemicalElementLayout, waterLayout, soilIndicationLayout, culturePracticeLayout;
		Image image1, image2, image3, image4, image5, image6;
		/// <summary>
		/// startDateEntry is a DatePicker despite its name, as its lookup shows; datePicker is a
		/// second, separate DatePicker.
		/// </summary>
		DatePicker startDateEntry, datePicker;
		/// <summary>
		/// Pickers are numbered by level within a section: four levels each, except farm condition
		/// with two. The last*Level counters below refer to these numbers, so a water counter of 3
		/// means waterPicker1 to waterPicker3 are listed.
		/// </summary>
		CustomPicker farmingMethodPicker1, farmingMethodPicker2, farmingMethodPicker3, farmingMethodPicker4, farmConditionPicker1, farmConditionPicker2,
			waterPicker1, waterPicker2, waterPicker3, waterPicker4, soilIndicationPicker1, soilIndicationPicker2, soilIndicationPicker3, soilIndicationPicker4,
			culturePracticePicker1, culturePracticePicker2, culturePracticePicker3, culturePracticePicker4;
		/// <summary>
		/// Fourteen element entries, entryN through entryNa, are each named by an element symbol;
		/// the remaining entries carry section-prefixed names.
		/// </summary>
		Entry farmingMethodEntry, phEntry, ecEntry, entryN, entryP, entryK, entryCa, entryMg, entryS, entryB, entryFe, entryMn, entryZn, entryCu, entryMo, entryCl, entryNa,
			waterEntry, soilIndicatorEntry, brandEntry, culturePracticeEntry;
		/// <summary>
		/// Fully qualified because the file imports no namespace for the AsNum controls library.
		/// </summary>
		global::AsNum.XFControls.RadioGroup concentrationFactorRadioGroup;

		/// <summary>
		/// Null until a crop is chosen.
		/// </summary>
		Category selectedCrop;
		// Deepest level chosen in each section; the message lists pickers 1 to this level.
		int lastFarmingMethodLevel, lastFarmConditionLevel, lastWaterLevel, lastSoilIndicatorLevel, lastCulturePracticeLevel;
		// Photo slot id ("1" to "6") to the picture's local file, attached to the message.
		System.Collections.Generic.Dictionary<string, string> imageList = new System.Collections.Generic.Dictionary<string, string>();
		/// <summary>
		/// Starts as an empty instance rather than null, so code reading it before the user picks a
		/// unit gets an object, not a null reference.
		/// </summary>
		SelectListItem selectedMeasurementUnit = new SelectListItem();
		/// <summary>
		/// Null until an image is selected.
		/// </summary>
		string selectedImageId;

		/// <summary>
		/// Builds the page from its markup and fills the control fields declared above: each of the
		/// 62 control fields gets exactly one lookup here. Adding a control to the markup needs
		/// both a field declaration and a matching lookup line.
		/// </summary>
		private void __InitComponentRuntime () { 
			// Must run first: it creates the elements and registers their x:Name values in the
			// page's name scope, which every FindByName below searches.
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml (this, typeof(DiagnosticPage)); 
			// Each lookup goes by the exact x:Name string and casts to the type argument. A
			// renamed element or a changed element type in the markup must therefore be changed
			// here too; for example, the section pickers are fetched as CustomPicker, not Picker.
			totalImageLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> (this, "totalImageLabel");
			photoLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout> (this, "photoLayout");
			image1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image> (this, "image1");
			imageLabel1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> (this, "imageLabel1");
			image2 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image> (this, "image2");
			imageLabel2 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> (this, "imageLabel2");
			image3 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image> (this, "image3");
			imageLabel3 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> (this, "imageLabel3");
			image4 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image> (this, "image4");
			imageLabel4 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> (this, "imageLabel4");
			image5 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image> (this, "image5");
			imageLabel5 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> (this, "imageLabel5");
			image6 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image> (this, "image6");
			imageLabel6 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> (this, "imageLabel6");
			startDateEntry = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.DatePicker> (this, "startDateEntry");
			farmingMethodLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout> (this, "farmingMethodLayout");
			farmingMethodPicker1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Solritra.Common.CustomPicker> (this, "farmingMethodPicker1");
			farmingMethodPicker2 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Solritra.Common.CustomPicker> (this, "farmingMethodPicker2");
			farmingMethodPicker3 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Solritra.Common.CustomPicker> (this, "farmingMethodPicker3");
			farmingMethodPicker4 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Solritra.Common.CustomPicker> (this, "farmingMethodPicker4");
			farmingMethodEntry = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry> (this, "farmingMethodEntry");
			farmConditionLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout> (this, "farmConditionLayout");
			phEntry = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry> (this, "phEntry");
			ecEntry = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry> (this, "ecEntry");
			farmConditionPicker1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Solritra.Common.CustomPicker> (this, "farmConditionPicker1");
			farmConditionPicker2 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Solritra.Common.CustomPicker> (this, "farmConditionPicker2");
			chemicalElementLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout> (this, "chemicalElementLayout");
			// The radio group is fetched as the library's RadioGroup type, matching its declared
			// field.
			concentrationFactorRadioGroup = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::AsNum.XFControls.RadioGroup> (this, "concentrationFactorRadioGroup");
			entryN = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry> (this, "entryN");
			entryP = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry> (this, "entryP");
			entryK = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry> (this, "entryK");
			entryCa = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry> (this, "entryCa");
			entryMg = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry> (this, "entryMg");
			entryS = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry> (this, "entryS");
			entryB = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry> (this, "entryB");
			entryFe = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry> (this, "entryFe");
			entryMn = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry> (this, "entryMn");
			entryZn = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry> (this, "entryZn");
			entryCu = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry> (this, "entryCu");
			entryMo = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry> (this, "entryMo");
			entryCl = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry> (this, "entryCl");
			entryNa = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry> (this, "entryNa");
			waterLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout> (this, "waterLayout");
			waterPicker1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Solritra.Common.CustomPicker> (this, "waterPicker1");
			waterPicker2 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Solritra.Common.CustomPicker> (this, "waterPicker2");
			waterPicker3 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Solritra.Common.CustomPicker> (this, "waterPicker3");
			waterPicker4 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Solritra.Common.CustomPicker> (this, "waterPicker4");
			waterEntry = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry> (this, "waterEntry");
			soilIndicationLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout> (this, "soilIndicationLayout");
			soilIndicationPicker1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Solritra.Common.CustomPicker> (this, "soilIndicationPicker1");
			soilIndicationPicker2 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Solritra.Common.CustomPicker> (this, "soilIndicationPicker2");
			soilIndicationPicker3 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Solritra.Common.CustomPicker> (this, "soilIndicationPicker3");
			soilIndicationPicker4 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Solritra.Common.CustomPicker> (this, "soilIndicationPicker4");
			soilIndicatorEntry = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry> (this, "soilIndicatorEntry");
			culturePracticeLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout> (this, "culturePracticeLayout");
			culturePracticePicker1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Solritra.Common.CustomPicker> (this, "culturePracticePicker1");
			culturePracticePicker2 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Solritra.Common.CustomPicker> (this, "culturePracticePicker2");
			culturePracticePicker3 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Solritra.Common.CustomPicker> (this, "culturePracticePicker3");
			culturePracticePicker4 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Solritra.Common.CustomPicker> (this, "culturePracticePicker4");
			brandEntry = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry> (this, "brandEntry");
			culturePracticeEntry = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry> (this, "culturePracticeEntry");
			datePicker = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.DatePicker> (this, "datePicker");
		}

		/// <summary>
		/// Returns a new ContentPresenter on each call, so every radio item gets its own instance;
		/// a ContentPresenter displays the Content of the templated view it is placed in. Being
		/// static, it reads no page state.
		/// </summary>
		static object CreateUnselectedRadioItem () {
			global::Xamarin.Forms.ContentPresenter presenter = new global::Xamarin.Forms.ContentPresenter ();
			// A fresh name scope keeps any x:Name inside this item from clashing with the page's
			// names or with other items built by the same factory.
			global::Xamarin.Forms.Internals.NameScope.SetNameScope (presenter, new global::Xamarin.Forms.Internals.NameScope ());
			// Requests a width of 200 device-independent units for the item.
			presenter.SetValue (global::Xamarin.Forms.VisualElement.WidthRequestProperty, 200d);
			return presenter;
		}

		/// <summary>
		/// Builds the same presenter as CreateUnselectedRadioItem, name scope and 200-unit width
		/// included, so selected and unselected items make the same width request.
		/// </summary>
		static object CreateSelectedRadioItem () {
			global::Xamarin.Forms.ContentPresenter presenter = new global::Xamarin.Forms.ContentPresenter ();
			global::Xamarin.Forms.Internals.NameScope.SetNameScope (presenter, new global::Xamarin.Forms.Internals.NameScope ());
			presenter.SetValue (global::Xamarin.Forms.VisualElement.WidthRequestProperty, 200d);
			return presenter;
		}

	}
}
