/*
 * Lets the user enter target ppm values for fertilizers split across tank A and tank B, and works
 * out each fertilizer's secondary-element ppm and the grams to dissolve. The constructor stores
 * the crop and builds two fertilizer lists that are bound to two list views. As each ppm entry
 * changes, PPM_TextChanged updates the matching FertilizerPPM object in place, using the tank
 * volume and the selected concentration factor. OnCalculate then combines both lists and opens
 * SoillessResultPage with the crop id and the factor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solritra.Clinic;
using Solritra.Translation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Solritra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SoillessAbSolutionPage : Solritra.Common.BasePage
	{
        /// <summary>
        /// Only the crop's id is used, and only in OnCalculate.
        /// </summary>
        Category crop;
        List<FertilizerPPM> _FertilizerPPMList1;
        List<FertilizerPPM> _FertilizerPPMList2;

        /// <summary>
        /// InitializeComponent has to run before InitData, because InitData writes to the named
        /// controls created from the XAML.
        /// </summary>
        public SoillessAbSolutionPage(Category crop)
		{
			InitializeComponent ();
            this.crop = crop;
            InitData();

        }

        void InitData()
        {
            tankALabel.Text = $"{AppResources.Tank} A";
            tankBLabel.Text = $"{AppResources.Tank} B";

            // Each option's Id is the dilution multiplier used in the grams formula, so "1:100"
            // carries 100.
            List<SelectListItem> concentrationFactorList = new List<SelectListItem>();
            var item100 = new SelectListItem { Id = 100, Name = "1:100" };
            concentrationFactorList.Add(item100);
            concentrationFactorList.Add(new SelectListItem { Id = 200, Name = "1:200" });
            concentrationFactorRadioGroup.ItemsSource = concentrationFactorList;
            // Preselecting 1:100 keeps SelectedItem non-null, since the handlers cast it without a
            // check.
            concentrationFactorRadioGroup.SelectedItem = item100;

            // Composition is the percentage of Element in the fertilizer, and
            // CompositionSecondaryElement is the percentage of SecondaryElement. Name is also the
            // lookup key that entries match through ClassId.
            _FertilizerPPMList1 = new List<FertilizerPPM>();
            _FertilizerPPMList1.Add(new FertilizerPPM
 {
     Name = AppResources.CalciumNtrate,
     Element = "Ca",
     SecondaryElement = "N",
     Composition = 19.0m,
     CompositionSecondaryElement = 15.5m
 });
            _FertilizerPPMList1.Add(new FertilizerPPM
 {
     Name = AppResources.PotassiumNitrate,
     Element = "K",
     SecondaryElement = "N",
     Composition = 36.666666666666666666666666667m,
     CompositionSecondaryElement = 13.0m
 });
            _FertilizerPPMList1.Add(new FertilizerPPM
 {
     Name = $"{AppResources.NitricAcid} (67%)",
     Element = "N",
     Composition = 14.74m
 });
            _FertilizerPPMList1.Add(new FertilizerPPM
 {
     Name = AppResources.AmmoniumNitrate,
     Element = "N",
     Composition = 34.0m
 });
            _FertilizerPPMList1.Add(new FertilizerPPM
 {
     Name = $"{AppResources.IronChelate} (13.3%)",
     Element = "Fe",
     Composition = 13.3m
 });

            // The height is set from the row count, so five rows of height 40 give 5 * 40 + 50 =
            // 250.
            ppmListView1.HeightRequest = _FertilizerPPMList1.Count() * ppmListView1.RowHeight + 50;
            ppmListView1.ItemsSource = _FertilizerPPMList1;

            // This list is shown in the second list view.
            _FertilizerPPMList2 = new List<FertilizerPPM>();
            _FertilizerPPMList2.Add(new FertilizerPPM
 {
     Name = AppResources.MagnesiumSulphate,
     Element = "Mg",
     SecondaryElement = "S",
     Composition = 10.0m,
     CompositionSecondaryElement = 13.0m
 });
            _FertilizerPPMList2.Add(new FertilizerPPM
 {
     Name = AppResources.MonopotassiumPhosphate,
     Element = "P",
     SecondaryElement = "K",
     Composition = 23.043478260869565217391304348m,
     CompositionSecondaryElement = 28.333333333333333333333333333m
 });
            _FertilizerPPMList2.Add(new FertilizerPPM
 {
     Name = AppResources.PotassiumChloride,
     Element = "K",
     Composition = 51.666666666666666666666666667m
 });
            _FertilizerPPMList2.Add(new FertilizerPPM
 {
     Name = AppResources.PotassiumSulphate,
     Element = "K",
     SecondaryElement = "S",
     Composition = 41.666666666666666666666666667m,
     CompositionSecondaryElement = 18.0m
 });
            _FertilizerPPMList2.Add(new FertilizerPPM
 {
     Name = $"{AppResources.PhosphoricAcid} (75%)",
     Element = "P",
     Composition = 22.60869565217391304347826087m
 });
            _FertilizerPPMList2.Add(new FertilizerPPM
 {
     Name = AppResources.DiammoniumPhosphate,
     Element = "P",
     SecondaryElement = "N",
     Composition = 23.043478260869565217391304348m,
     CompositionSecondaryElement = 21.0m
 });
            _FertilizerPPMList2.Add(new FertilizerPPM
 {
     Name = AppResources.MonoammoniumPhosphate,
     Element = "P",
     SecondaryElement = "N",
     Composition = 20.869565217391304347826086957m,
     CompositionSecondaryElement = 11.0m
 });
            _FertilizerPPMList2.Add(new FertilizerPPM
 {
     Name = AppResources.ManganeseSulphate,
     Element = "Mn",
     Composition = 28.0m
 });
            _FertilizerPPMList2.Add(new FertilizerPPM
 {
     Name = AppResources.ManganeseChelate,
     Element = "Mn",
     Composition = 12.0m
 });
            _FertilizerPPMList2.Add(new FertilizerPPM
 {
     Name = AppResources.Solubor,
     Element = "B",
     Composition = 20.5m
 });
            _FertilizerPPMList2.Add(new FertilizerPPM
 {
     Name = AppResources.Borax,
     Element = "B",
     Composition = 11.2m
 });
            _FertilizerPPMList2.Add(new FertilizerPPM
 {
     Name = AppResources.SodiumPentaborate,
     Element = "B",
     Composition = 18.0m
 });
            _FertilizerPPMList2.Add(new FertilizerPPM
 {
     Name = AppResources.ZincSulphate,
     Element = "Zn",
     Composition = 23.0m
 });
            _FertilizerPPMList2.Add(new FertilizerPPM
 {
     Name = AppResources.ZincChelate,
     Element = "Zn",
     Composition = 14.2m
 });
            _FertilizerPPMList2.Add(new FertilizerPPM
 {
     Name = AppResources.CopperSulphate,
     Element = "Cu",
     Composition = 25.0m
 });
            _FertilizerPPMList2.Add(new FertilizerPPM
 {
     Name = AppResources.CopperChelate,
     Element = "Cu",
     Composition = 13.0m
 });
            _FertilizerPPMList2.Add(new FertilizerPPM
 {
     Name = AppResources.SodiumMolybdate,
     Element = "Mo",
     Composition = 39.0m
 });
            _FertilizerPPMList2.Add(new FertilizerPPM
 {
     Name = AppResources.AmmoniumMolybdate,
     Element = "Mo",
     Composition = 54.0m
 });

            ppmListView2.HeightRequest = _FertilizerPPMList2.Count() * ppmListView2.RowHeight + 50;
            ppmListView2.ItemsSource = _FertilizerPPMList2;
        }

        /// <summary>
        /// Each ppm Entry raises this handler, and its ClassId must equal a fertilizer Name from
        /// one of the two lists.
        /// </summary>
        void PPM_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            decimal newValue;
            if (!string.IsNullOrEmpty(entry.Text) && decimal.TryParse(entry.Text, out newValue))
            {
                // The search tries the first list and then the second, and uses the first Name
                // that matches.
                var fertilizer = _FertilizerPPMList1.FirstOrDefault(fe => fe.Name == entry.ClassId);
                if (fertilizer == null)
                {
                    fertilizer = _FertilizerPPMList2.FirstOrDefault(fe => fe.Name == entry.ClassId);
                }

                fertilizer.PPM = newValue;
                if (fertilizer.CompositionSecondaryElement.HasValue)
                {
                    // The secondary-element ppm scales by the ratio of the two percentages. For
                    // calcium nitrate at 190 ppm Ca, the result is 190 * 15.5 / 19 = 155 ppm N.
                    fertilizer.SecondaryElementPPM = decimal.Round(newValue * fertilizer.CompositionSecondaryElement.Value / fertilizer.Composition, 2);
                }

                decimal tankVolume = 0;
                // The factor and tank volume are read at the moment of this edit, and GramsNeeded
                // is computed from those values.
                var concentrationFactor = ((SelectListItem)concentrationFactorRadioGroup.SelectedItem).Id;
                // If the tank volume text does not parse, GramsNeeded keeps its previous value
                // while PPM and SecondaryElementPPM still update.
                if (decimal.TryParse(tankVolumeEntry.Text.Trim(), out tankVolume))
                {
                    // The grams are the ppm divided by the percentage and by 10, then multiplied
                    // by the volume and the factor. For 190 ppm of calcium nitrate (19), a volume
                    // of 100 and a factor of 100, this gives 190 / 19 / 10 * 100 * 100 = 10000.
                    fertilizer.GramsNeeded = decimal.Round(newValue / fertilizer.Composition / 10 * tankVolume * concentrationFactor, 2);
                }
            }
            else
            {
                // A cleared entry takes its fertilizer out of the solution and the totals.
                var fertilizer = _FertilizerPPMList1.Union(_FertilizerPPMList2).First(fe => fe.Name == entry.ClassId);
                // First throws when no Name matches, which differs from the FirstOrDefault lookups
                // in the branch above.
                fertilizer.PPM = null;
                fertilizer.SecondaryElementPPM = null;
                fertilizer.GramsNeeded = null;
            }
        }

        /// <summary>
        /// Setting SelectedItem back to null clears the row selection after every tap.
        /// </summary>
        void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var list = sender as ListView;
            list.SelectedItem = null;
        }

        void OnCalculate(object sender, EventArgs e)
        {
            var concentrationFactor = ((SelectListItem)concentrationFactorRadioGroup.SelectedItem).Id;
            // The combined list holds the first list's items before the second's, and it includes
            // fertilizers whose PPM is null.
            var ppmList = _FertilizerPPMList1.Union(_FertilizerPPMList2).ToList();

            // The result page gets the live FertilizerPPM objects that the entries have been
            // editing.
            SoillessResultPage soillessSolutionResultPage = new SoillessResultPage(crop.id, concentrationFactor, ppmList);
            Navigation.PushAsync(soillessSolutionResultPage);
        }

	}
}
