/*
 * Walks a user through a yes/no symptom tree to find which nutrient a crop lacks, then shows how
 * well that nutrient is absorbed at the pH the user entered. The first page collects the pH and
 * builds the question list. Each answer that leads to another question pushes a new instance of
 * this page carrying the same list, the reached question and the pH text, so the navigation stack
 * mirrors the path taken. When an answer reaches a leaf, the current page fetches an element-by-pH
 * table from a web service, picks the row for the leaf's element and adjusted pH, and colours the
 * rate by band.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using Solritra.Clinic;
using Solritra.Common;
using Solritra.Model;
using Solritra.Translation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Solritra
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FoliageFertilizerPage : BasePage
	{
		Category selectedCrop;

		/// <summary>
		/// The node shown on this page. OnYes and OnNo replace it before calling SetQuestion, so on
		/// a leaf it holds the final answer.
		/// </summary>
		Question currentQuestion;
		/// <summary>
		/// Shared by every page pushed during one walk. It is built once in InitData and handed on
		/// through the second constructor.
		/// </summary>
		List<Question> yesNoTest;

		public FoliageFertilizerPage(Category crop)
		{
			InitializeComponent ();

			selectedCrop = crop;

			InitData();
		}

		/// <summary>
		/// Used for each step after the first. It shows the given question directly, skips the pH
		/// entry and keeps the pH text so the final step can compute the rate.
		/// </summary>
		public FoliageFertilizerPage(List<Question> yesNoTest, Question currentQuestion, string ph)
		{
			InitializeComponent();
			this.yesNoTest = yesNoTest;

			this.currentQuestion = currentQuestion;
			phEntry.Text = ph;

			phLayout.IsVisible = false;
			questionLayout.IsVisible = true;
			SetQuestion();

		}

		void InitData()
		{
			step1Label.Text = $"{AppResources.PleaseEnter} PH";

			// Only the Simplified Chinese resources need the extra word appended to the prompt.
			if(Config.Language == "zh-Hans")
			{
				step1Label.Text += AppResources.Value;
			}

			// The questions form a graph keyed by Id. YesId and NoId must name Ids in this list,
			// and leaves set IsFinalAnswer with a FinalElement matching the ElementName values
			// returned by the service. A final answer follows the Yes of the question before it.
			yesNoTest = new List<Question>
			{
				new Question()
				{
					Id = 1,
					Text = AppResources.Q1,
					YesId = 2,
					NoId = 16,
					Image = "Q1"
				},

				new Question()
				{
					Id = 2,
					Text = AppResources.Q2,
					YesId = 3,
					NoId = 9,
					Image = "Q2"
				},

				new Question()
				{
					Id = 3,
					Text = AppResources.Q3,
					YesId = 4,
					NoId = 5,
					Image = "Q3"
				},

				new Question()
				{
					Id = 4,
					Text = AppResources.PHOSPHORUS,
					IsFinalAnswer = true,
					FinalElement = "P"
				},

				new Question()
				{
					Id = 5,
					Text = AppResources.Q4,
					YesId = 6,
					NoId = 7,
					Image = "Q4"
				},

				new Question()
				{
					Id = 6,
					Text = AppResources.NITROGEN,
					IsFinalAnswer = true,
					FinalElement = "N"
				},

				new Question()
				{
					Id = 7,
					Text = AppResources.Q5,
					YesId = 8,
					Image = "Q5"
				},

				new Question()
				{
					Id = 8,
					Text = AppResources.MOLYBDENUM,
					IsFinalAnswer = true,
					FinalElement = "Mo"
				},
				
				new Question()
				{
					Id = 9,
					Text = AppResources.Q6,
					YesId = 10,
					Image = "Q6"
				},


				new Question()
				{
					Id = 10,
					Text = AppResources.Q7,
					YesId = 11,
					NoId = 12,
					Image = "Q7"
				},

				new Question()
				{
					Id = 11,
					Text = AppResources.MAGNESIUM,
					IsFinalAnswer = true,
					FinalElement = "Mg"
				},

				new Question()
				{
					Id = 12,
					Text = AppResources.Q8,
					YesId = 13,
					NoId = 14,
					Image = "Q8"
				},

				new Question()
				{
					Id = 13,
					Text = AppResources.POTASSIUM,
					IsFinalAnswer = true,
					FinalElement = "K"
				},

				new Question()
				{
					Id = 14,
					Text = AppResources.Q9,
					YesId = 15,
					Image = "Q9"
				},

				new Question()
				{
					Id = 15,
					Text = AppResources.CHLORIDE,
					IsFinalAnswer = true,
					FinalElement = "Cl"
				},

				new Question()
				{
					Id = 16,
					Text = AppResources.Q10,
					YesId = 17,
					Image = "Q10"
				},

				new Question()
				{
					Id = 17,
					Text = AppResources.Q11,
					YesId = 18,
					NoId = 22,
					Image = "Q11"
				},

				new Question()
				{
					Id = 18,
					Text = AppResources.Q12,
					YesId = 19,
					NoId = 20,
					Image = "Q12"
				},

				new Question()
				{
					Id = 19,
					Text = AppResources.BORON,
					IsFinalAnswer = true,
					FinalElement = "B"
				},

				new Question()
				{
					Id = 20,
					Text = AppResources.Q13,
					YesId = 21,
					Image = "Q13"
				},

				new Question()
				{
					Id = 21,
					Text = AppResources.CALCIUM,
					IsFinalAnswer = true,
					FinalElement = "Ca"
				},

				new Question()
				{
					Id = 22,
					Text = AppResources.Q14,
					YesId = 23,
					Image = "Q14"
				},

				new Question()
				{
					Id = 23,
					Text = AppResources.Q15,
					YesId = 24,
					NoId = 28,
					Image = "Q15"
				},

				new Question()
				{
					Id = 24,
					Text = AppResources.Q16,
					YesId = 25,
					NoId = 26,
					Image = "Q16"
				},

				new Question()
				{
					Id = 25,
					Text = AppResources.SULFUR,
					IsFinalAnswer = true,
					FinalElement = "S"
				},

				new Question()
				{
					Id = 26,
					Text = AppResources.Q17,
					YesId = 27,
					Image = "Q17"
				},

				new Question()
				{
					Id = 27,
					Text = AppResources.COPPER,
					IsFinalAnswer = true,
					FinalElement = "Cu"
				},

				new Question()
				{
					Id = 28,
					Text = AppResources.Q18,
					YesId = 29,
					NoId = 33,
					Image = "Q18"
				},

				new Question()
				{
					Id = 29,
					Text = AppResources.Q19,
					YesId = 30,
					NoId = 31,
					Image = "Q19"
				},

				new Question()
				{
					Id = 30,
					Text = AppResources.IRON,
					IsFinalAnswer = true,
					FinalElement = "Fe"
				},

				new Question()
				{
					Id = 31,
					Text = AppResources.Q20,
					YesId = 32,
					Image = "Q20"
				},

				new Question()
				{
					Id = 32,
					Text = AppResources.MANGANESE,
					IsFinalAnswer = true,
					FinalElement = "Mn"
				},

				new Question()
				{
					Id = 33,
					Text = AppResources.Q21,
					YesId = 34,
					Image = "Q21"
				},

				new Question()
				{
					Id = 34,
					Text = AppResources.ZINC,
					IsFinalAnswer = true,
					FinalElement = "Zn",
					Description = AppResources.ZincSymptoms
				}
			};

			// The walk starts at the root question, Id 1.
			currentQuestion = yesNoTest.Find(t => t.Id == 1);
			SetQuestion();
		}

		/// <summary>
		/// A leaf ends the walk on this page whatever the flag is, so the answer appears without a
		/// further push. Otherwise the flag decides between pushing a new page for the question
		/// (after an answer) and showing it here (on page creation).
		/// </summary>
		void SetQuestion(bool showOnNextPage = false)
		{
			if(currentQuestion.IsFinalAnswer)
			{
				CalculateAbsorptionRate();
				return;
			}

			if(showOnNextPage)
			{
				Navigation.PushAsync(new FoliageFertilizerPage(yesNoTest, currentQuestion, phEntry.Text));
				return;
			}

			questionLabel.Text = $"{currentQuestion.Text}";

			// The image name is assigned as a string, which Xamarin.Forms converts to a file image
			// source. The assignment is posted to the main thread.
			Device.BeginInvokeOnMainThread(() =>{
				questionImage.Source = currentQuestion.Image;
			});
		}

		void OnNext(object sender, EventArgs e)
		{
			// Only emptiness is checked here. A non-numeric pH is rejected later, when the final
			// answer parses it.
			if(string.IsNullOrEmpty(phEntry.Text))
			{
				DisplayAlert("", $"{AppResources.PleaseEnter} pH", "OK");
				return;
			}

			phLayout.IsVisible = false;
			questionLayout.IsVisible = true;
		}

		void OnYes(object sender, EventArgs e)
		{
			Microsoft.Azure.Mobile.Analytics.Analytics.TrackEvent("Foliage Fertilizer Events", new Dictionary<string, string>{ { "Yes", $"Q{currentQuestion.Id}" } });
			// Every non-final question has a YesId, so Yes always moves on. If it lands on a leaf,
			// SetQuestion computes the result on this page instead of pushing.
			currentQuestion = yesNoTest.Find(t=>t.Id == currentQuestion.YesId);
			SetQuestion(true);
		}

		void OnNo(object sender, EventArgs e)
		{
			Microsoft.Azure.Mobile.Analytics.Analytics.TrackEvent("Foliage Fertilizer Events", new Dictionary<string, string>{ { "No", $"Q{currentQuestion.Id}" } });

			// A NoId left at 0 means the question has no No branch, so the walk ends with no
			// element found and the element and rate section is hidden.
			if(currentQuestion.NoId == 0)
			{
				questionLayout.IsVisible = false;
				finalAnswerLayout.IsVisible = true;
				elementLayout.IsVisible = false;

				answerDescriptionLabel.Text = AppResources.NoElementMatchingSymptom;
				return;
			}
			currentQuestion = yesNoTest.Find(t => t.Id == currentQuestion.NoId);
			SetQuestion(true);
		}


		void OnDone(object sender, EventArgs e)
		{
			// Pops every page pushed during the walk, including the pH page.
			Navigation.PopToRootAsync();
		}

		async void CalculateAbsorptionRate()
		{
			try
			{
				UserDialogs.Instance.ShowLoading();

				absorptionRateLabel.Text = $"{AppResources.AbsorptionRate}:";

				// The whole table is fetched for each final answer and then filtered locally.
				string response = await $"{"https://b2b.vendor.example"}/api/wiki/element/".AppendPathSegment("ph", false).GetStringAsync();
				var resultObj = JsonConvert.DeserializeObject<List<ElementPH>>(response);

				// This is a deferred query; it is evaluated when FirstOrDefault runs below.
				var dbData = resultObj.Where(p => p.ElementName == currentQuestion.FinalElement);

				decimal ph;

				// Parsing uses the current culture, so the decimal separator follows the device
				// settings. The exception thrown below is caught by this method and reported
				// through HandleException.
				if(!decimal.TryParse(phEntry.Text, out ph))
				{
					throw new Exception("PH " + AppResources.MustBeNumber);
				}

				// Rounds an odd tenth down to an even one so it can match a table row. For 6.3, 63
				// % 2 = 1, so it becomes 6.2; 6.4 gives 0 and stays. A value with hundredths such
				// as 6.35 gives 1.5 and becomes 6.25, which matches only if the table holds that
				// exact pH.
				if((ph * 10) % 2 != 0)
				{
					ph -= 0.1m;
				}

				var dataRow = dbData.FirstOrDefault(r => r.PH == ph);

				// When there is no row for this element and pH, the rate is shown as 0% in red.
				if(dataRow != null)
				{
					absorptionRateValueLabel.Text = $"{dataRow.AbsorptionRate:0.00}%";
					// Each band includes its upper bound: up to 20 is red, above 20 up to 40
					// orange, up to 60 yellow, up to 80 lime, and above 80 green. For example,
					// 45.5 shows yellow.
					if(dataRow.AbsorptionRate <= 20)
					{
						absorptionRateValueLabel.BackgroundColor = Color.Red;
					}
					else if(dataRow.AbsorptionRate > 20 && dataRow.AbsorptionRate <= 40)
					{
						absorptionRateValueLabel.BackgroundColor = Color.FromHex("#ff8000");
					}
					else if(dataRow.AbsorptionRate > 40 && dataRow.AbsorptionRate <= 60)
					{
						absorptionRateValueLabel.BackgroundColor = Color.Yellow;
					}
					else if(dataRow.AbsorptionRate > 60 && dataRow.AbsorptionRate <= 80)
					{
						absorptionRateValueLabel.BackgroundColor = Color.Lime;
					}
					else
					{
						absorptionRateValueLabel.BackgroundColor = Color.Green;
					}
				}
				else
				{
					absorptionRateValueLabel.Text = "0%";
					absorptionRateValueLabel.BackgroundColor = Color.Red;
				}

				questionLayout.IsVisible = false;
				finalAnswerLayout.IsVisible = true;

				answerLabel.Text = $"{AppResources.YourCropLackOf}: {currentQuestion.Text}";
				// Only the zinc leaf sets a Description; the other leaves leave it unset.
				answerDescriptionLabel.Text = currentQuestion.Description;

				Microsoft.Azure.Mobile.Analytics.Analytics.TrackEvent("Foliage Fertilizer Events", new Dictionary<string, string>{
							{ "Final Answer", answerLabel.Text },
							{ "Final Description", currentQuestion.Description}
						});
			}
			catch (Exception ex)
			{
				// Network, parsing and pH errors all end here, and the finally block hides the
				// loading dialog in every case.
				HandleException(ex, "Error");
			}
			finally
			{
				UserDialogs.Instance.HideLoading();
			}
		}
	}
}
