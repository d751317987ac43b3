/*
 * Builds a four-level cascade of culture-practice pickers, where each choice fills and reveals the
 * next level, and sends the whole diagnostic form as an email through Mailgun's HTTP messages
 * endpoint. SetCulturePractice seeds the first picker and wires Unfocused handlers. Each handler
 * records the deepest level reached in lastCulturePracticeLevel, which GenerateMailgunParameters
 * later uses to find the pickers by name and join their selections. The same level-counter pattern
 * is read for the farming method, farm condition, water and soil sections. OnSubmit posts the
 * multipart form that GenerateMailgunParameters fills and returns to the root page on success.
 */
using Acr.UserDialogs;
using Flurl.Http;
using Flurl.Http.Content;
using System;
using Solritra.Translation;
using Xamarin.Forms;
using System.ComponentModel;
using AsNum.XFControls;
using Solritra.Common;

namespace Solritra
{
    public partial class DiagnosticPage : BasePage
    {
        #region Private methods    

        /// <summary>
        /// Meant to run once per page: calling it again would add the five level-1 items a second
        /// time and attach a second handler to each picker, so every choice would be processed
        /// twice.
        /// </summary>
        private void SetCulturePractice()
        {
            //fields are declared in DiagnosticPage.Controls.cs and built in DiagnosticPage.Layout.cs
            culturePracticePicker1.Items.Add(AppResources.Land);
            culturePracticePicker1.Items.Add(AppResources.Irrigation);
            culturePracticePicker1.Items.Add(AppResources.Foliage);
            culturePracticePicker1.Items.Add(AppResources.PlantingMethod);
            culturePracticePicker1.Items.Add(AppResources.GreenHouse);

            //Picker 1 Events
            culturePracticePicker1.Unfocused += (sender, e) => {
                // Each level's handler runs when its picker loses focus rather than on selection
                // change, so closing the picker commits the choice and drives the next step.
                var picker1 = sender as Picker;

                // Closing the picker without a choice leaves the lower levels and the recorded
                // level exactly as they were.
                if (picker1.SelectedItem == null)
                {
                    return;
                }
                // Choosing again at level 1 cuts the recorded depth back to 1, so the submit text
                // stops after this level until a deeper picker is confirmed.
                lastCulturePracticeLevel = 1;
                culturePracticeEntry.IsVisible = false;
                brandEntry.IsVisible = false;
                datePicker.IsVisible = false;
                // Lower pickers are emptied so items from an earlier branch never mix with the new
                // branch's list.
                culturePracticePicker2.Items.Clear();
                culturePracticePicker3.Items.Clear();
                culturePracticePicker4.Items.Clear();

                culturePracticePicker2.IsVisible = true;
                culturePracticePicker3.IsVisible = false;            
                culturePracticePicker4.IsVisible = false;               

                // Branches compare the displayed text with the same localized AppResources strings
                // used to fill the list, so item text and checks must come from the same
                // resources.
                string selectedItem = picker1.SelectedItem.ToString();
                if (selectedItem == AppResources.Land)
                {
                    culturePracticePicker2.Items.Add(AppResources.YearsOfFarming);
                    culturePracticePicker2.Items.Add(AppResources.Previous2YearsCrops);
                    culturePracticePicker2.Items.Add(AppResources.PreviousFertilizerUsed);
                }
                else if (selectedItem == AppResources.Irrigation)
                {
                    culturePracticePicker2.Items.Add(AppResources.LiquidFertilizer);
                    culturePracticePicker2.Items.Add(AppResources.Other);
                }
                else if (selectedItem == AppResources.Foliage)
                {
                    culturePracticePicker2.Items.Add(AppResources.FertilizerSprayingPractice);
                    culturePracticePicker2.Items.Add(AppResources.Hormone);
                    culturePracticePicker2.Items.Add(AppResources.Other);
                }
                else if (selectedItem == AppResources.PlantingMethod)
                {
                    culturePracticePicker2.Items.Add(AppResources.SeedlingDirectToSoil);                    
                    culturePracticePicker2.Items.Add(AppResources.Nursery);                    
                }
                else if (selectedItem == AppResources.GreenHouse)
                {
                    culturePracticePicker2.Items.Add(AppResources.Netting);
                    culturePracticePicker2.Items.Add(AppResources.GreenHouseWithFilm);
                    culturePracticePicker2.Items.Add(AppResources.OpenField);
                }
                else
                {
                    // A value outside the five known items leaves nothing to choose, so level 2
                    // stays hidden.
                    culturePracticePicker2.IsVisible = false;
                }

                if (culturePracticePicker2.IsVisible)
                {
                    // Focus is queued on the main thread so it runs after this Unfocused handler
                    // returns, which opens the next picker automatically.
                    Device.BeginInvokeOnMainThread(() => culturePracticePicker2.Focus());
                }
            };

            //Picker 2 Events
            culturePracticePicker2.Unfocused += (sender, e) => {
                var picker = sender as Picker;
                if (picker.SelectedItem == null)
                {
                    return;
                }

                // Level 3 and 4 lists are rebuilt below, so a change at level 2 discards any
                // deeper choice.
                lastCulturePracticeLevel = 2;
                culturePracticeEntry.IsVisible = false;
                brandEntry.IsVisible = false;
                datePicker.IsVisible = false;

                culturePracticePicker3.Items.Clear();
                culturePracticePicker4.Items.Clear();

                culturePracticePicker3.IsVisible = true;
                culturePracticePicker4.IsVisible = false;

                string selectedItem = picker.SelectedItem.ToString();
                // The order of these checks matters: under Foliage every choice but Other gets the
                // interval list; Other opens the free-text entry below.
                if (selectedItem == AppResources.PreviousFertilizerUsed)
                {
                    culturePracticePicker3.Items.Add(AppResources.ChemicalCompound);
                    culturePracticePicker3.Items.Add(AppResources.OrganicFertilizer);
                    culturePracticePicker3.Items.Add(AppResources.LiquidFertilizer);
                }
                else if (selectedItem == AppResources.LiquidFertilizer)
                {
                    // Each item is built from two resource words joined by a space, and the
                    // level-3 handler never compares against these combined strings, so both fall
                    // through to its final brand and product-type branch.
                    culturePracticePicker3.Items.Add(AppResources.Own + " " + AppResources.Formula);
                    culturePracticePicker3.Items.Add(AppResources.Buy + " " + AppResources.Formula);
                }
                else if (culturePracticePicker1.SelectedItem.ToString() == AppResources.Foliage && selectedItem != AppResources.Other)
                {
                    culturePracticePicker3.Items.Add(AppResources.Weekly);
                    culturePracticePicker3.Items.Add(AppResources.Monthly);
                    culturePracticePicker3.Items.Add(AppResources.Other);
                }
                else if(selectedItem == AppResources.SeedlingDirectToSoil)
                {
                    // Planting by seedling ends the cascade with a date instead of a third list,
                    // and the date picker opens at once.
                    culturePracticePicker3.IsVisible = false;
                    datePicker.IsVisible = true;
                    Device.BeginInvokeOnMainThread(() => datePicker.Focus());
                }
                else if (selectedItem == AppResources.Nursery)
                {
                    culturePracticePicker3.Items.Add(AppResources.SeedlingMedia);
                    culturePracticePicker3.Items.Add(AppResources.TimeOfTransplant);
                }
                else if (selectedItem == AppResources.Netting)
                {
                    culturePracticePicker3.Items.Add(AppResources.FullNetting);
                    culturePracticePicker3.Items.Add(AppResources.HalfNetting);
                    culturePracticePicker3.Items.Add(AppResources.Other);
                }
                else if (selectedItem == AppResources.GreenHouseWithFilm)
                {
                    culturePracticePicker3.Items.Add(AppResources.FullControlSystem);
                    culturePracticePicker3.Items.Add(AppResources.JustFilmOnTop);
                    culturePracticePicker3.Items.Add(AppResources.Other);
                }
                else if (selectedItem == AppResources.Other || selectedItem == AppResources.YearsOfFarming
                    || selectedItem == AppResources.Previous2YearsCrops)
                {
                    // Free-text cases end at level 2. For example, Land > YearsOfFarming records
                    // level 2 and shows the entry, so the submit text ends with "Land >
                    // YearsOfFarming" followed by the typed text.
                    culturePracticeEntry.IsVisible = true;
                    culturePracticePicker3.IsVisible = false;
                }
                else
                {
                    // Any other level-2 choice shows nothing further, and the recorded depth stays
                    // at 2.
                    culturePracticePicker3.IsVisible = false;
                }

                if (culturePracticePicker3.IsVisible)
                {
                    Device.BeginInvokeOnMainThread(() => culturePracticePicker3.Focus());
                }
            };

            //Picker 3 Events
            culturePracticePicker3.Unfocused += (sender, e) => {
                var picker = sender as Picker;
                if (picker.SelectedItem == null)
                {
                    return;
                }

                // Every widget that could finish the branch is hidden first, then at most one path
                // below shows the entries or picker it needs.
                lastCulturePracticeLevel = 3;
                culturePracticeEntry.IsVisible = false;
                brandEntry.IsVisible = false;
                datePicker.IsVisible = false;

                culturePracticePicker4.Items.Clear();

                culturePracticePicker4.IsVisible = true;

                string selectedItem = picker.SelectedItem.ToString();
                if(selectedItem == AppResources.SeedlingMedia)
                {
                    culturePracticePicker4.Items.Add(AppResources.Peatmoss);
                    culturePracticePicker4.Items.Add(AppResources.Cocopeat);
                    culturePracticePicker4.Items.Add(AppResources.Other);
                }
                else if(selectedItem == AppResources.TimeOfTransplant)
                {
                    // Transplant time, like seedling planting at level 2, ends with the date
                    // picker rather than a fourth list.
                    culturePracticePicker4.IsVisible = false;
                    datePicker.IsVisible = true;
                    Device.BeginInvokeOnMainThread(() => datePicker.Focus());
                }
                else if (selectedItem == AppResources.FullNetting)
                {
                    culturePracticePicker4.Items.Add(AppResources.FullCover);
                    culturePracticePicker4.Items.Add(AppResources.SideOpen);
                }
                else if (selectedItem == AppResources.JustFilmOnTop)
                {
                    culturePracticePicker4.Items.Add(AppResources.SideOpen);
                    culturePracticePicker4.Items.Add(AppResources.NettingOnSide);
                }
                else if (selectedItem == AppResources.Other)
                {
                    // Other is tested before the GreenHouse check, so Other under Netting or film
                    // still opens the free-text entry.
                    culturePracticePicker4.IsVisible = false;
                    culturePracticeEntry.IsVisible = true;
                }
                else if (culturePracticePicker1.SelectedItem.ToString() == AppResources.GreenHouse)
                {
                    // Greenhouse choices without a fourth list, such as FullControlSystem or
                    // HalfNetting, end the cascade at level 3 with no entry.
                    culturePracticePicker4.IsVisible = false;
                }
                else
                {
                    // Remaining choices reach here, for example Land > PreviousFertilizerUsed >
                    // ChemicalCompound, or Foliage > Hormone > Weekly. These show both the brand
                    // entry and the culture entry, with the culture entry relabelled as a product
                    // type.
                    brandEntry.IsVisible = true;
                    culturePracticeEntry.IsVisible = true;
                    culturePracticeEntry.Placeholder = AppResources.ProductType;
                }

                if (culturePracticePicker4.IsVisible)
                {
                    Device.BeginInvokeOnMainThread(() => culturePracticePicker4.Focus());
                }
            };

            //Picker 4
            culturePracticePicker4.Unfocused += (sender, e) => {
                var picker = sender as Picker;
                if (picker.SelectedItem == null)
                {
                    return;
                }

                // The last level has no further widgets, so confirming a choice here only extends
                // the recorded depth to 4.
                lastCulturePracticeLevel = 4;              
            };
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// The loading overlay is shown first and hidden in finally, so it disappears whether
        /// sending succeeds or throws.
        /// </summary>
        async void OnSubmit(object sender, EventArgs e)
        {
            try
            {
                UserDialogs.Instance.ShowLoading();

                string mailgunBaseUrl = "https://api.mailgun.net/v3";
                string mailDomain = "mail.clinic.example";
                string apiKey = "YOUR_MAILGUN_API_KEY";
                // Sends to the domain's messages path with basic authentication (user "api", the
                // key as password). Flurl by default throws on a non-success status, so a rejected
                // send skips the success alert and reaches the catch block.
                await $"{mailgunBaseUrl}/{mailDomain}/messages"
                        .WithBasicAuth("api", apiKey)
                        .PostMultipartAsync(cfg =>
                        {
                            GenerateMailgunParameters(cfg);
                        }).ReceiveString();

                // The success alert is awaited before navigating, so the page stays until the user
                // dismisses it.
                await DisplayAlert(AppResources.Successful, AppResources.AdvisoryRequestSubmitted, "OK");
                await Navigation.PopToRootAsync();

            }
            catch (Exception ex)
            {
                // Any failure, whether network, HTTP status or a null while building the message,
                // is handed to HandleException, and the user stays on the page with the form
                // intact.
                HandleException(ex, "Error");
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Fills the multipart form field by field. Repeated names such as the two bcc entries and
        /// each attachment are added as separate parts with the same name.
        /// </summary>
        private void GenerateMailgunParameters(CapturedMultipartContent multipartFormDataContent)
        {
            multipartFormDataContent.AddString("from", "support@clinic.example");
            multipartFormDataContent.AddString("to", "support@clinic.example");
            multipartFormDataContent.AddString("bcc", "advisor1@clinic.example");
            multipartFormDataContent.AddString("bcc", "advisor2@clinic.example");
            // The case number is the six-digit yyMMdd date, then "P" and the user id, then the
            // two-digit second. For example, user id 42 at second 07 gives the date digits
            // followed by "P4207".
            string caseNo = $"{DateTime.Now.ToString("yyMMdd")}P{currentUser.id}{DateTime.Now.ToString("ss")}";
            // When the user has no email, the username is shown in the subject instead.
            string subjectEmail = string.IsNullOrEmpty(currentUser.email) ? currentUser.username : currentUser.email;
            multipartFormDataContent.AddString("subject", $"[Case #{caseNo}] - Diagnostic request from {subjectEmail}");

            string messageText = $"Name: {currentUser.first_name}\r\n";
            messageText += $"Email: {currentUser.email}\r\n";
            // The username is reported under the Phone label.
            messageText += $"Phone: {currentUser.username}\r\n\r\n";

            messageText += $"Crop: {selectedCrop.name}\r\n";
            // The "D" format writes the long date pattern of the current culture.
            messageText += $"Problem start date: {startDateEntry.Date.ToString("D")}\r\n";

            messageText += "Farming Method: ";
            string pickerName;
            Picker picker;
            // For each section, pickers named with suffixes 1 through the section's recorded level
            // are looked up in that section's layout and joined with " > ", with a line break
            // after the last. Each name must resolve in the layout's name scope. A picker with no
            // selection adds nothing between separators, and a level of 0 adds no picker text at
            // all.
            for (int i = 1; i <= lastFarmingMethodLevel; i++)
            {
                pickerName = $"farmingMethodPicker{i}";
                picker = farmingMethodLayout.FindByName<Picker>(pickerName);
                messageText += picker.SelectedItem?.ToString();
                messageText += (i == lastFarmingMethodLevel) ? "\r\n" : " > ";
            }
            // Text is appended only when the entry is visible, so entries left over from an
            // abandoned branch are ignored.
            if (farmingMethodEntry.IsVisible)
            {
                messageText += farmingMethodEntry.Text;
            }
            messageText += "\r\n";

            messageText += "Farm Condition: \r\n";
            messageText += "PH: " + phEntry.Text + "\r\n";
            messageText += "E.C: " + ecEntry.Text + "\r\n";
            for (int i = 1; i <= lastFarmConditionLevel; i++)
            {
                pickerName = $"farmConditionPicker{i}";
                picker = farmConditionLayout.FindByName<Picker>(pickerName);
                messageText += picker.SelectedItem?.ToString();
                messageText += (i == lastFarmConditionLevel) ? "\r\n" : " > ";
            }
            // The fourteen element readings are written only while their layout is shown, each on
            // its own line and possibly empty.
            if (chemicalElementLayout.IsVisible)
            {
                messageText += $"N: {entryN.Text}\r\n";
                messageText += $"P: {entryP.Text}\r\n";
                messageText += $"K: {entryK.Text}\r\n";
                messageText += $"Ca: {entryCa.Text}\r\n";
                messageText += $"Mg: {entryMg.Text}\r\n";
                messageText += $"S: {entryS.Text}\r\n";
                messageText += $"B: {entryB.Text}\r\n";
                messageText += $"Fe: {entryFe.Text}\r\n";
                messageText += $"Mn: {entryMn.Text}\r\n";
                messageText += $"Zn: {entryZn.Text}\r\n";
                messageText += $"Cu: {entryCu.Text}\r\n";
                messageText += $"Mo: {entryMo.Text}\r\n";
                messageText += $"Cl: {entryCl.Text}\r\n";
                messageText += $"Na: {entryNa.Text}\r\n";
            }
            messageText += "\r\n";

            messageText += "Water: ";
            for (int i = 1; i <= lastWaterLevel; i++)
            {
                pickerName = $"waterPicker{i}";
                picker = waterLayout.FindByName<Picker>(pickerName);
                messageText += picker.SelectedItem?.ToString();
                messageText += (i == lastWaterLevel) ? "\r\n" : " > ";
            }
            if (waterEntry.IsVisible)
            {
                messageText += waterEntry.Text;
            }
            messageText += "\r\n";

            messageText += "Soil Condition: ";
            for (int i = 1; i <= lastSoilIndicatorLevel; i++)
            {
                pickerName = $"soilIndicationPicker{i}";
                picker = soilIndicationLayout.FindByName<Picker>(pickerName);
                messageText += picker.SelectedItem?.ToString();
                messageText += (i == lastSoilIndicatorLevel) ? "\r\n" : " > ";
            }
            if (soilIndicatorEntry.IsVisible)
            {
                messageText += soilIndicatorEntry.Text;
            }
            messageText += "\r\n";

            messageText += "Culture Practice: ";
            for (int i = 1; i <= lastCulturePracticeLevel; i++)
            {
                pickerName = $"culturePracticePicker{i}";
                picker = culturePracticeLayout.FindByName<Picker>(pickerName);
                messageText += picker.SelectedItem?.ToString();
                messageText += (i == lastCulturePracticeLevel) ? "\r\n" : " > ";
            }
            // Later checks overwrite earlier ones, so the date outranks the brand pair, which
            // outranks the plain entry. Because the brand branch also shows the culture entry, its
            // text appears as the Type line rather than on its own.
            string tempText = string.Empty;
            if (culturePracticeEntry.IsVisible)
            {
                tempText = culturePracticeEntry.Text;
            }
            if (brandEntry.IsVisible)
            {
                tempText = $"Brand:{brandEntry.Text}\r\nType: {culturePracticeEntry.Text}";
            }
            if (datePicker.IsVisible)
            {
                tempText = datePicker.Date.ToString();
            }
            // Nothing is appended when the visible widget's text is empty, which leaves the line
            // break alone.
            if (!string.IsNullOrEmpty(tempText))
            {
                messageText += tempText;
            }
            messageText += "\r\n";


            // The message body goes as plain text built with CRLF line breaks.
            multipartFormDataContent.AddString("text", messageText);

            // For each image entry, an "attachment" string part holding "@" plus the key is added,
            // then a file part from the value under the same field name.
            foreach (var image in imageList)
            {
                multipartFormDataContent.AddString("attachment", "@" + image.Key);
                multipartFormDataContent.AddFile("attachment", image.Value);
            }
        }      

        /// <summary>
        /// Reacts only to changes of the SelectedItem property and ignores other property
        /// notifications from the radio group.
        /// </summary>
        private void OnRadioGroupPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(RadioGroup.SelectedItem)))
            {
                try
                {
                    var control = sender as RadioGroup;

                    // Clearing the selection leaves the previously stored unit name unchanged.
                    if (control.SelectedItem != null)
                    {
                        // Only the Name is copied into the existing selectedMeasurementUnit
                        // object. An item that is not a SelectListItem makes the cast yield null,
                        // and the resulting exception is passed to HandleException.
                        selectedMeasurementUnit.Name = (control.SelectedItem as SelectListItem).Name;
                    }
                }
                catch (Exception ex)
                {
                    HandleException(ex, "Error");
                }
            }
        }

        #endregion

    }
}
