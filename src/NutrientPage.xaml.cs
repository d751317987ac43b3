/*
 * Shows a crop's nutrients as a two-column list. Each time the page appears, it fetches the crop's
 * nutrient records as JSON, drops the B element, and sorts the rest by display order. It then sets
 * each record's baseline text and a cycling background colour, and binds the records in pairs to
 * the list view. A loading dialog covers the work and is hidden even if it fails.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using Solritra.Common;
using Solritra.Model;
using Solritra.Translation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Solritra
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NutrientPage : BasePage
	{
		Category crop;

		public NutrientPage(Category crop)
		{
			InitializeComponent();
			Title = string.Format("{0} {1}", crop.name, AppResources.Nutrient);
			this.crop = crop;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Not awaited, so the page shows before the data arrives; every appearance fetches
			// again.
			GetNutrients();
		}

		async Task GetNutrients()
		{
			try
			{
				UserDialogs.Instance.ShowLoading();

				var data = await string.Format("{0}/api/wiki/", "https://b2b.portal.example").AppendPathSegment("nutrients")
				                              .SetQueryParams(new
				                              {
					                              cropId = crop.id
				                              }).GetStringAsync();
				var nutrients = JsonConvert.DeserializeObject<ObservableCollection<Nutrient>>(data);
				// Removes only the first B entry; if there is none, Remove gets null and the list
				// is unchanged.
				nutrients.Remove(nutrients.FirstOrDefault(n => n.ElementId == ElementId.B));
				nutrients = new ObservableCollection<Nutrient>(nutrients.OrderBy(n => n.DisplayOrder));

				for (int i = 0; i < nutrients.Count; i++)
				{
					nutrients[i].FormattedBaseline = string.Format("{0:0.######}kg", nutrients[i].Baseline);

					// A present MinBaseline turns the text into a range, e.g. 2 and 0.5 give "2kg
					// - 0.5kg".
					if (nutrients[i].MinBaseline != null)
						nutrients[i].FormattedBaseline = string.Format("{0:0.######}kg - {1:0.######}kg", nutrients[i].Baseline, nutrients[i].MinBaseline);

					// Each colour follows from the previous item's, so four colours repeat in
					// order; the first item takes the default.
					switch (i > 0 ? nutrients[i - 1].BackgroundColor : string.Empty)
					{
						case "#f05125":
							nutrients[i].BackgroundColor = "#7fbb42";
							break;
						case "#7fbb42":
							nutrients[i].BackgroundColor = "#32a0da";
							break;
						case "#32a0da":
							nutrients[i].BackgroundColor = "#fdb813";
							break;
						default:
							nutrients[i].BackgroundColor = "#f05125";
							break;
					}
				}

				// With no nutrients, the list view keeps whatever items source it had before.
				if (nutrients.Count > 0)
				{
					nutrientListView.ItemsSource = new TwoColumnList<Nutrient>(nutrients).ModelPairs;
				}
			}
			catch (Exception ex)
			{
				HandleException(ex, "Error");
			}
			finally
			{
				UserDialogs.Instance.HideLoading();
			}
		}

		void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			nutrientListView.SelectedItem = null;
		}
	}
}
