/*
 * Collects a crop diagnosis from a tapped-together form: a four-level water source cascade, a
 * four-level soil indicator cascade and up to six photos. Each cascade level is a picker whose
 * Unfocused handler fills and focuses the next picker from the current choice, hides and clears
 * every deeper level, and records the deepest answered level in lastWaterLevel or
 * lastSoilIndicatorLevel. When a choice is Other, a free-text entry is shown in place of the next
 * picker. A photo cell tap remembers its slot id and opens a popup; SetPictureByAction then
 * captures or picks an image, stores its path in imageList under that slot and updates the cell
 * and the count label.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;

using Xamarin.Forms;

using Solritra.Common;
using Solritra.Clinic;
using Solritra.Translation;

using Acr.UserDialogs;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Services;

namespace Solritra
{
    public partial class DiagnosticPage : BasePage
    {
        /// <summary>
        /// Builds the form, registers the controls by name, stores the crop, fills the first level
        /// of both cascades and attaches the radio group and measurement unit hooks.
        /// </summary>
        public DiagnosticPage(Category crop)
        {
            InitializeComponent();

            // The form is built in code, so each control field is registered under its own name,
            // as XAML would, for the FindByName lookups of the message and the photo slots.
            var names = new Xamarin.Forms.Internals.NameScope();
            // The new scope becomes this page's name scope, so name lookups from the page and its
            // children resolve through it.
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, names);
            // DeclaredOnly limits the scan to fields declared by DiagnosticPage itself, across all
            // its partial parts. It must run after InitializeComponent, when the fields hold their
            // controls; a field that is still null fails the Element test and is skipped.
            foreach (var field in typeof(DiagnosticPage).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (field.GetValue(this) is Element element)
                    ((Xamarin.Forms.Internals.INameScope)names).RegisterName(field.Name, element);

            // Kept for use after construction; none of the setup calls below read it.
            selectedCrop = crop;
            // Each Set method runs once here, so each picker gets exactly one Unfocused handler;
            // calling one again would add a second handler and a second batch of first-level
            // items.
            SetWater();
            SetSoilIndicator();
            SetCulturePractice();
            // The handler is only attached here and is never detached in this class.
            concentrationFactorRadioGroup.PropertyChanged += OnRadioGroupPropertyChanged;
            // The context is the object held by selectedMeasurementUnit at this moment; assigning
            // another object to the field later does not change it.
            chemicalElementLayout.BindingContext = selectedMeasurementUnit;
        }

        /// <summary>
        /// Only a StackLayout may raise this, or the cast throws before the popup opens.
        /// </summary>
        async void OnUpload(object sender, EventArgs e)
        {
            // StyleId "1".."6" on each photo cell maps to image1..image6 and imageLabel1..imageLabel6.
            selectedImageId = ((StackLayout)sender).StyleId;
            // selectedImageId, set just above, is the slot that SetPictureByAction fills once an
            // action is chosen.
            await PopupNavigation.Instance.PushAsync(new ChoosePicturePopup());
        }

        /// <summary>
        /// Takes a new photo or picks one from the gallery and puts it in the slot held in
        /// selectedImageId, replacing any earlier photo there.
        /// </summary>
        public async Task SetPictureByAction(string action)
        {
            try
            {
                MediaFile file = null;
                // The action is matched against the localized labels, so it must equal one of them
                // exactly; any other string leaves file null and ends at the null check.
                if (action == AppResources.TakePicture)
                {
                    // Initialize is awaited before the camera checks, since those checks read the
                    // plugin state it sets up.
                    await CrossMedia.Current.Initialize();

                    // Either missing capability stops here with an alert, and the slot keeps its
                    // current photo.
                    if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                    {
                        await DisplayAlert(AppResources.NoCamera, AppResources.CameraNotSupported, "OK");
                        return;
                    }

                    // Both capture and pick use the same size and compression, so all stored
                    // photos share one quality setting.
                    file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions { PhotoSize = PhotoSize.Medium, CompressionQuality = Config.COMPRESS_PERCENTAGE });
                }
                else if (action == AppResources.ChooseFromGallery)
                {
                    if (!CrossMedia.Current.IsPickPhotoSupported)
                    {
                        await DisplayAlert(AppResources.PhotoNotSupported, AppResources.NoPermissionForPhoto, "OK");
                        return;
                    }

                    file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions { PhotoSize = PhotoSize.Medium, CompressionQuality = Config.COMPRESS_PERCENTAGE });
                }

                // Null also covers the user cancelling the camera or the gallery, which leaves the
                // slot and the count unchanged.
                if (file == null)
                    return;

                // The file stays on the device; OnSubmit attaches it from this path.
                imageList[selectedImageId] = file.Path;
                // The image and label names are built from the slot id, for example slot "3"
                // updates image3 and imageLabel3.
                photoLayout.FindByName<Image>($"image{selectedImageId}").Source = ImageSource.FromFile(file.Path);
                photoLayout.FindByName<Label>($"imageLabel{selectedImageId}").Text = AppResources.Edit;
                // The count is the number of filled slots, not of uploads: filling slots 1 and 4
                // shows "(2/6)", and replacing the photo in slot 4 keeps it at 2.
                totalImageLabel.Text = string.Format("{0} ({1}/{2})", AppResources.UploadedPicture, imageList.Count, 6);
            }
            catch (Exception ex)
            {
                // Any exception from the camera, the gallery or the lookups ends here, so a failed
                // attempt leaves the earlier slot contents in place.
                HandleException(ex, "Error");
            }
        }

        /// <summary>
        /// Water cascade, for example Rain, then the self-made pond, then the colour of water, then
        /// a colour at level four; River, Underground or the government pipe end at level one.
        /// </summary>
        void SetWater() {
            waterPicker1.Items.Add(AppResources.Rain);
            waterPicker1.Items.Add(AppResources.River);
            waterPicker1.Items.Add(AppResources.Underground);
            waterPicker1.Items.Add(AppResources.GovPipe);
            waterPicker1.Items.Add(AppResources.Other);
            // Unfocused fires even when the user backs out, so a picker with no selection leaves
            // the deeper levels untouched.
            waterPicker1.Unfocused += (sender, e) =>
            {
                var picker = sender as Picker;
                if (picker.SelectedItem == null)
                {
                    return;
                }
                // The level is set whenever this picker closes with a selection, so reopening
                // level one after reaching level four drops the recorded level back to 1.
                lastWaterLevel = 1;
                waterEntry.IsVisible = false;
                // Levels two to four are emptied before refilling, so an answer from an earlier
                // path never stays below a new level-one choice.
                waterPicker2.Items.Clear();
                waterPicker2.IsVisible = true;
                waterPicker3.Items.Clear();
                waterPicker3.IsVisible = false;
                waterPicker4.Items.Clear();
                waterPicker4.IsVisible = false;

                var selectedItem = picker.SelectedItem.ToString();
                // Only Rain has a second level; Other swaps in the text entry instead, and every
                // other source hides level two.
                if (selectedItem == AppResources.Rain)
                {
                    waterPicker2.Items.Add(AppResources.SelfMakePond);
                }
                else if (selectedItem == AppResources.Other)
                {
                    waterPicker2.IsVisible = false;
                    waterEntry.IsVisible = true;
                }
                else
                {
                    waterPicker2.IsVisible = false;
                }

                if (waterPicker2.IsVisible)
                {
                    // The Focus call is queued to the main thread so it runs after this Unfocused
                    // handler returns, which opens the next picker without the user tapping it.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        waterPicker2.Focus();
                    });
                }
            };

            waterPicker2.Unfocused += (sender, e) =>
            {
                var picker = sender as Picker;
                if (picker.SelectedItem == null)
                {
                    return;
                }
                // Same pattern one level down: it clears and hides only levels three and four,
                // never level two.
                lastWaterLevel = 2;
                waterEntry.IsVisible = false;
                waterPicker3.Items.Clear();
                waterPicker3.IsVisible = true;
                waterPicker4.Items.Clear();
                waterPicker4.IsVisible = false;

                var selectedItem = picker.SelectedItem.ToString();
                // Only the self-made pond leads to a third level, which offers the colour of
                // water.
                if (selectedItem == AppResources.SelfMakePond)
                {
                    waterPicker3.Items.Add(AppResources.ColorOfWater);
                }
                else
                {
                    waterPicker3.IsVisible = false;
                }

                if (waterPicker3.IsVisible)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        waterPicker3.Focus();
                    });
                }
            };

            waterPicker3.Unfocused += (sender, e) =>
            {
                var picker = sender as Picker;
                if (picker.SelectedItem == null)
                {
                    return;
                }
                // Level four is refilled only for the colour of water; any other level-three
                // answer hides it.
                lastWaterLevel = 3;
                waterEntry.IsVisible = false;
                waterPicker4.Items.Clear();
                waterPicker4.IsVisible = true;

                var selectedItem = picker.SelectedItem.ToString();
                if (selectedItem == AppResources.ColorOfWater)
                {
                    waterPicker4.Items.Add(AppResources.Green);
                    waterPicker4.Items.Add(AppResources.Yellow);
                    waterPicker4.Items.Add(AppResources.Blue);
                    waterPicker4.Items.Add(AppResources.Brown);
                    waterPicker4.Items.Add(AppResources.Red);
                    waterPicker4.Items.Add(AppResources.Clear);
                    waterPicker4.Items.Add(AppResources.Other);
                }
                else
                {
                    waterPicker4.IsVisible = false;
                }

                if (waterPicker4.IsVisible)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        waterPicker4.Focus();
                    });
                }
            };

            // The last level opens nothing; choosing Other here shows the text entry, any other
            // colour hides it.
            waterPicker4.Unfocused += (sender, e) =>
            {
                var picker = sender as Picker;
                if (picker.SelectedItem == null)
                {
                    return;
                }
                lastWaterLevel = 4;
                waterEntry.IsVisible = false;

                var selectedItem = picker.SelectedItem.ToString();
                if (selectedItem == AppResources.Other)
                {
                    waterEntry.IsVisible = true;
                }
            };
        }

        /// <summary>
        /// Soil cascade; the branch taken at level two depends on both the level-one and level-two
        /// answers, and only the root path reaches level four.
        /// </summary>
        void SetSoilIndicator() {
            soilIndicationPicker1.Items.Add(AppResources.SoilColor);
            soilIndicationPicker1.Items.Add(AppResources.SoilStructure);
            soilIndicationPicker1.Items.Add(AppResources.LeaveColor);
            soilIndicationPicker1.Items.Add(AppResources.RootFirmation);
            soilIndicationPicker1.Unfocused += (sender, e) =>
            {
                var picker = sender as Picker;
                if (picker.SelectedItem == null)
                {
                    return;
                }
                // Mirrors the water cascade: record the level, hide the text entry, empty and hide
                // every deeper picker.
                lastSoilIndicatorLevel = 1;
                soilIndicatorEntry.IsVisible = false;
                soilIndicationPicker2.Items.Clear();
                soilIndicationPicker2.IsVisible = true;
                soilIndicationPicker3.Items.Clear();
                soilIndicationPicker3.IsVisible = false;
                soilIndicationPicker4.Items.Clear();
                soilIndicationPicker4.IsVisible = false;

                var selectedItem = picker.SelectedItem.ToString();
                // Each level-one indicator fills level two with its own list; an unmatched value
                // hides level two.
                if (selectedItem == AppResources.SoilColor)
                {
                    soilIndicationPicker2.Items.Add(AppResources.Red);
                    soilIndicationPicker2.Items.Add(AppResources.Yellow);
                    soilIndicationPicker2.Items.Add(AppResources.Brown);
                    soilIndicationPicker2.Items.Add(AppResources.Black);
                    soilIndicationPicker2.Items.Add(AppResources.White);
                    soilIndicationPicker2.Items.Add(AppResources.Other);
                }
                else if (selectedItem == AppResources.SoilStructure)
                {
                    soilIndicationPicker2.Items.Add(AppResources.Sandy);
                    soilIndicationPicker2.Items.Add(AppResources.Silt);
                    soilIndicationPicker2.Items.Add(AppResources.Clay);
                    soilIndicationPicker2.Items.Add(AppResources.Other);
                }
                else if (selectedItem == AppResources.LeaveColor)
                {
                    // None of the leaf colour entries is matched in the level-two handler, so any
                    // of them falls to its last branch and ends the cascade at level two.
                    soilIndicationPicker2.Items.Add(String.Format("10% {0} {1}", AppResources.Very, AppResources.Yellow));
                    soilIndicationPicker2.Items.Add(String.Format("20% {0}", AppResources.Yellow));
                    soilIndicationPicker2.Items.Add(String.Format("30% {0} {1} {2}", AppResources.Yellow, AppResources.To, AppResources.Green));
                    soilIndicationPicker2.Items.Add(String.Format("40% {0} {1} {2}", AppResources.Green, AppResources.To, AppResources.Yellow));
                    soilIndicationPicker2.Items.Add(String.Format("50% {0} {1} {2}", AppResources.Green, AppResources.Slighly, AppResources.Yellow));
                    soilIndicationPicker2.Items.Add(String.Format("60% {0} {1}", AppResources.Light, AppResources.Green));
                    soilIndicationPicker2.Items.Add(String.Format("70% {0}", AppResources.Green));
                    soilIndicationPicker2.Items.Add(String.Format("80% {0} {1}", AppResources.Dark, AppResources.Green));
                    soilIndicationPicker2.Items.Add(String.Format("90% {0} {1}", AppResources.Dark, AppResources.Green));
                    soilIndicationPicker2.Items.Add(String.Format("100% {0} {1} {2} {3}", AppResources.Dark, AppResources.Green, AppResources.To, AppResources.Blue));
                }
                else if (selectedItem == AppResources.RootFirmation)
                {
                    soilIndicationPicker2.Items.Add(AppResources.RootHair);
                    soilIndicationPicker2.Items.Add(AppResources.Structure);
                }
                else
                {
                    soilIndicationPicker2.IsVisible = false;
                }

                if (soilIndicationPicker2.IsVisible)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        soilIndicationPicker2.Focus();
                    });
                }
            };

            soilIndicationPicker2.Unfocused += (sender, e) =>
            {
                var picker = sender as Picker;
                if (picker.SelectedItem == null)
                {
                    return;
                }
                // The choice at level two is read together with level one, which still holds its
                // answer.
                lastSoilIndicatorLevel = 2;
                soilIndicatorEntry.IsVisible = false;
                soilIndicationPicker3.Items.Clear();
                soilIndicationPicker3.IsVisible = true;
                soilIndicationPicker4.Items.Clear();
                soilIndicationPicker4.IsVisible = false;
               
                var selectedItem = picker.SelectedItem.ToString();
                // Soil colour and soil structure lead to a shade or a percentage unless Other was
                // chosen; because the Other test is in these conditions, Other falls through to
                // the branch that shows the text entry.
                if (soilIndicationPicker1.SelectedItem.ToString() == AppResources.SoilColor && selectedItem != AppResources.Other)
                {
                    soilIndicationPicker3.Items.Add(AppResources.Light);
                    soilIndicationPicker3.Items.Add(AppResources.Medium);
                    soilIndicationPicker3.Items.Add(AppResources.Dark);
                }
                else if (soilIndicationPicker1.SelectedItem.ToString() == AppResources.SoilStructure && selectedItem != AppResources.Other)
                {
                    // These literal percentages are shown the same in every language.
                    soilIndicationPicker3.Items.Add("20%");
                    soilIndicationPicker3.Items.Add("40%");
                    soilIndicationPicker3.Items.Add("60%");
                    soilIndicationPicker3.Items.Add("80%");
                    soilIndicationPicker3.Items.Add("100%");
                }
                else if (selectedItem == AppResources.RootHair)
                {
                    soilIndicationPicker3.Items.Add(AppResources.Less);
                    soilIndicationPicker3.Items.Add(AppResources.Medium);
                    soilIndicationPicker3.Items.Add(AppResources.Alot);
                }
                else if (selectedItem == AppResources.Structure)
                {
                    soilIndicationPicker3.Items.Add(AppResources.MainRoot);
                    soilIndicationPicker3.Items.Add(AppResources.SubRoot);
                }
                else if (selectedItem == AppResources.Other)
                {
                    soilIndicationPicker3.IsVisible = false;
                    soilIndicatorEntry.IsVisible = true;
                }
                else
                {
                    soilIndicationPicker3.IsVisible = false;
                }

                if (soilIndicationPicker3.IsVisible)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        soilIndicationPicker3.Focus();
                    });
                }
            };

            soilIndicationPicker3.Unfocused += (sender, e) =>
            {
                var picker = sender as Picker;
                if (picker.SelectedItem == null)
                {
                    return;
                }
                // Only main root or sub root opens level four; a shade, percentage or root hair
                // amount ends the cascade here at level three.
                lastSoilIndicatorLevel = 3;
                soilIndicatorEntry.IsVisible = false;
                soilIndicationPicker4.Items.Clear();
                soilIndicationPicker4.IsVisible = true;

                var selectedItem = picker.SelectedItem.ToString();
                if (selectedItem == AppResources.MainRoot || selectedItem == AppResources.SubRoot)
                {
                    soilIndicationPicker4.Items.Add(AppResources.Less);
                    soilIndicationPicker4.Items.Add(AppResources.Medium);
                    soilIndicationPicker4.Items.Add(AppResources.Alot);
                }
                else
                {
                    soilIndicationPicker4.IsVisible = false;
                }

                if (soilIndicationPicker4.IsVisible)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        soilIndicationPicker4.Focus();
                    });
                }
            };

            soilIndicationPicker4.Unfocused += (sender, e) =>
            {
                var picker = sender as Picker;
                if (picker.SelectedItem == null)
                {
                    return;
                }
                // The last soil level opens nothing further; Other shows the text entry and any
                // other answer leaves it hidden.
                lastSoilIndicatorLevel = 4;
                soilIndicatorEntry.IsVisible = false;

                var selectedItem = picker.SelectedItem.ToString();
                if (selectedItem == AppResources.Other)
                {
                    soilIndicatorEntry.IsVisible = true;
                }
            };
        }
    }
}
