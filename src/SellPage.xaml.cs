/*
 * Lets a seller create a new product or edit an existing one, and talks to the server's REST API
 * through Flurl. The parameterless constructor sets up create mode, where Save runs Submit, which
 * sends every field, photo and product type in one POST. The product constructor sets up edit
 * mode, with Delete and Update toolbar items; here each photo change and each product-type
 * checkbox is sent to the server at once, and Update only PUTs the plain fields. OnAppearing runs
 * InitDropdown once per visit, and hasAppeared with isPickPhoto keeps it from reloading when the
 * page returns from the camera or gallery. Photos for both modes are kept in imageList, keyed by
 * slot number.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using Acr.UserDialogs;
using System.Linq;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Rg.Plugins.Popup.Services;
using FFImageLoading.Forms;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Solritra.Common;
using Solritra.Translation;

namespace Solritra
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SellPage : BasePage
	{
		/// <summary>
		/// Keys are slot numbers as strings ("1" to "6"), taken from a photo layout's StyleId or
		/// from DisplayExistingData's counter. Submit parses them with int.Parse, so they must stay
		/// numeric. In create mode the values hold raw bytes; in edit mode they hold the server's
		/// image record, whose id is needed to delete it later.
		/// </summary>
		Dictionary<string, JsonImage> imageList = new Dictionary<string, JsonImage>();
		/// <summary>
		/// Product-type options loaded by InitDropdown. Their IsChecked flags are read by Submit
		/// and set by DisplayExistingData.
		/// </summary>
		ObservableCollection<SelectListItem> productTypes;
		/// <summary>
		/// Null means create mode and non-null means edit mode; most methods branch on this.
		/// </summary>
		Product product;
		/// <summary>
		/// Set by OnUpload from the tapped slot and read afterwards by SetPictureByAction, so a
		/// slot must be tapped before an action is applied.
		/// </summary>
		string selectedImageId;

		/// <summary>
		/// hasAppeared stops InitDropdown from reloading everything when the page reappears after
		/// the camera or gallery.
		/// </summary>
		bool hasAppeared = false;
		/// <summary>
		/// True only while SetPictureByAction runs, so the disappearance caused by opening the
		/// camera or gallery does not reset hasAppeared.
		/// </summary>
		bool isPickPhoto = false;
		const int MAX_PHOTO_UPLOAD = 6;
		/// <summary>
		/// Number of the category picker whose selection is the final category. It stays 0 until
		/// ShowSubcategory runs, and Validated rejects 0 in create mode.
		/// </summary>
		int lastCategoryLevel = 0;
		/// <summary>
		/// Set after the first InitDropdown so later runs do not add duplicate Unfocused handlers
		/// to the pickers.
		/// </summary>
		bool categoryPickersHooked = false;

		/// <summary>
		/// Create mode: the header tabs are shown and Save submits a new product.
		/// </summary>
		public SellPage()
		{
			InitializeComponent();

			header.SetSelectedTab(this);
			freeShippingCheckbox.IsChecked = false;

			ToolbarItems.Add(new ToolbarItem(AppResources.Save, "", Submit, ToolbarItemOrder.Default, 0));

			SetPlaceHolder();
		}

		/// <summary>
		/// Edit mode: the category pickers are hidden because Update never changes the category,
		/// and the page binds to the given product.
		/// </summary>
		public SellPage(Product product)
		{
			InitializeComponent();

			this.product = product;

			header.IsVisible = false;
			categoryLayout.IsVisible = false;
			Title = $"{AppResources.Edit} {AppResources.Product}";
			BindingContext = product;

			ToolbarItems.Add(new ToolbarItem(AppResources.Delete, "", Delete, ToolbarItemOrder.Default, 0));
			ToolbarItems.Add(new ToolbarItem(AppResources.Save, "", Update, ToolbarItemOrder.Default, 0));
			SetPlaceHolder();
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			// Loads only when not yet loaded and no modal page is on the stack.
			if (!hasAppeared && Navigation.ModalStack.Count == 0)
			{
				await InitDropdown();
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			// A normal departure clears hasAppeared so the next visit reloads the data; leaving to
			// pick a photo keeps it.
			if (!isPickPhoto)
			{
				hasAppeared = false;
			}
		}

		/// <summary>
		/// Builds labels from two resource words joined by a space. For zh-Hans the quantity label
		/// reverses the words and drops the space.
		/// </summary>
		void SetPlaceHolder()
		{
			maximumLabel.Text = string.Format("{0} {1}", AppResources.Quantity, AppResources.Available);

			if (Config.Language == "zh-Hans")
			{
				maximumLabel.Text = string.Format("{0}{1}", AppResources.Available, AppResources.Quantity);                
			}

			priceEntry.Placeholder = string.Format("{0} {1}", AppResources.Set, AppResources.Price);
			minOrderLabel.Text = string.Format("{0} {1}", AppResources.MinOrder, AppResources.Quantity);
		}

		/// <summary>
		/// The editor imitates a placeholder by holding the Description resource text in silver. On
		/// focus that text is cleared and the editor is refocused on the main thread.
		/// </summary>
		void description_Focused(object sender, FocusEventArgs e)
		{
			if (((Editor)sender).Text.Equals(AppResources.Description))
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					((Editor)sender).Text = string.Empty;
					((Editor)sender).TextColor = Color.Black;
					((Editor)sender).Focus();
				});
			}			
		}

		/// <summary>
		/// An empty editor gets the silver placeholder text back when it loses focus.
		/// </summary>
		void description_Unfocused(object sender, FocusEventArgs e)
		{
			if (((Editor)sender).Text.Equals(""))
			{
				((Editor)sender).Text = AppResources.Description;
				((Editor)sender).TextColor = Color.Silver;
			}
		}

		/// <summary>
		/// The tapped StackLayout's StyleId is the slot number, so tapping slot 3 looks up
		/// "image3". A FileImageSource means the slot still shows the "noimage" file that
		/// DeleteProductImage sets, so the popup opens without a delete option; a filled slot gets
		/// the delete button.
		/// </summary>
		async void OnUpload(object sender, EventArgs e)
		{
			selectedImageId = ((StackLayout)sender).StyleId;

			string imageString = string.Format("image{0}", selectedImageId);
			CachedImage imageView = photoLayout.FindByName<CachedImage>(imageString);

			var picturePopup = new ChoosePicturePopup();

			if (imageView.Source is FileImageSource)
			{
				await PopupNavigation.Instance.PushAsync(picturePopup);
			}
			else
			{
				picturePopup.DisplayDeleteButton();
				await PopupNavigation.Instance.PushAsync(picturePopup);
			}
		}

		/// <summary>
		/// Acts only in edit mode once loading has finished. hasAppeared is set only after
		/// DisplayExistingData and a delay, so boxes it checks are not sent to the server as new
		/// specs.
		/// </summary>
		void OnChecked(object sender, EventArgs e)
		{
			if (hasAppeared && product != null)
			{
				var checkbox = (Checkbox)sender;
				InsertDeleteProductSpec(checkbox);
			}
		}

		/// <summary>
		/// Loads the user, the root categories, the weight units and the product types. In edit
		/// mode it then fills in the product; in create mode it opens the photo chooser. The
		/// loading dialog is hidden in finally whatever fails.
		/// </summary>
		async Task InitDropdown()
		{
			try
			{
				UserDialogs.Instance.ShowLoading();

				if (currentUser == null)
				{
					currentUser = await GetCurrentUser();
				}

				if (product == null)
				{
					// Parent id 0 requests the top-level categories for picker 1.
					categoryPicker1.ItemsSource = await GetCategories(0);

					// Pickers 1 to 5 each reveal the next level when they lose focus; picker 6 has
					// no deeper level. They are hooked once, though this runs on each reappearance.
					for (int i = 1; i < 6 && !categoryPickersHooked; i++)
					{
						string categoryString = string.Format("categoryPicker{0}", i);
						Picker categoryPicker = categoryLayout.FindByName<Picker>(categoryString);
						// Each picker's StyleId is its level. When picker 2 loses focus, level
						// becomes 3 and picker 3 is filled with the children of picker 2's
						// selection.
						categoryPicker.Unfocused +=  async (sender, e) =>
						{
							Category category = (Category)((Picker)sender).SelectedItem;
							int level = Convert.ToInt32(((Picker)sender).StyleId);
							level += 1;
							string nextCategoryString = string.Format("categoryPicker{0}", level);
							Picker nextCategoryPicker = categoryLayout.FindByName<Picker>(nextCategoryString);
							await ShowSubcategory(category, nextCategoryPicker, level);
						};

					}
					categoryPickersHooked = true;
				}

				// Weight units come from the config endpoint in the current language.
				var result = await $"{Config.ServerUrl}/api/".AppendPathSegment($"config", false).AppendPathSegment($"weights", false).SetQueryParams(new
				{
					languageID = Config.LanguageID
				}, nullValueHandling: Flurl.NullValueHandling.Remove).GetStringAsync();
				List<SelectListItem> weights = JsonConvert.DeserializeObject<List<SelectListItem>>(result);
				weightUnitPicker.ItemsSource = weights;

				//Product Types --> Category --> Options
				result = await $"{Config.ServerUrl}/api/".AppendPathSegment($"attribute", false).AppendPathSegment($"specificationoptions", false).AppendPathSegment("1", false).SetQueryParams(new
				{
					languageID = Config.LanguageID
				}, nullValueHandling: Flurl.NullValueHandling.Remove).GetStringAsync();
				// Specification options under id 1 are the product types shown as checkboxes.
				productTypes = JsonConvert.DeserializeObject<ObservableCollection<SelectListItem>>(result);
				var columns = new TwoColumnList<SelectListItem>(productTypes);
				productTypeListView.ItemsSource = columns.ModelPairs;
				// One row of 30 units is reserved for each pair that TwoColumnList produces.
				productTypeListView.HeightRequest = columns.ModelPairs.Count*30;

				if (product != null)
				{
					DisplayExistingData(weights);
					// The one-second wait comes before hasAppeared is set, so checkbox events
					// raised while existing specs are shown are ignored by OnChecked.
					await Task.Delay(1000);
					hasAppeared = true;
				}
				else
				{
					hasAppeared = true;
				}

				// Shows the count against the limit, for example "(2/6)".
				totalImageLabel.Text = string.Format("{0} ({1}/{2})", AppResources.UploadedPicture, imageList.Count, MAX_PHOTO_UPLOAD);

				if (product == null)
				{
					//Simulate Tapped event.
					var uploadImage = photoLayout.Children[0];
					// Calls OnUpload directly with the first photo slot, so that child must be the
					// StackLayout that carries the slot's StyleId.
					OnUpload(uploadImage, new EventArgs());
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

		/// <summary>
		/// Compares action with the localized text of the take, choose and delete options. A picked
		/// file is stored in the selected slot and, in edit mode, uploaded at once.
		/// </summary>
		public async Task SetPictureByAction(string action)
		{
			MediaFile file = null;

			try
			{
				isPickPhoto = true;

				string imageString = string.Format("image{0}", selectedImageId);
				CachedImage imageView = photoLayout.FindByName<CachedImage>(imageString);

				string imageLabelString = string.Format("imageLabel{0}", selectedImageId);
				Label imageLabel = photoLayout.FindByName<Label>(imageLabelString);

				//Take Picture
				if (action == AppResources.TakePicture)
				{
					// The media plugin is initialized before the camera availability is checked.
					await CrossMedia.Current.Initialize();

					if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
					{
						await DisplayAlert(AppResources.NoCamera, AppResources.CameraNotSupported, "OK");
						return;
					}

					file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
					{
						PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium,
						CompressionQuality = Config.COMPRESS_PERCENTAGE,
					});
				}
				//Choose From Gallery
				else if (action == AppResources.ChooseFromGallery)
				{
					if (!CrossMedia.Current.IsPickPhotoSupported)
					{
						await DisplayAlert(AppResources.PhotoNotSupported, AppResources.NoPermissionForPhoto, "OK");
						return;
					}

					file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
					{
						PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium,
						CompressionQuality = Config.COMPRESS_PERCENTAGE,
					});
				}
				else if (action == AppResources.DeletePicture)
				{
					// Delete clears the slot (and the server copy in edit mode) and removes its
					// entry. file stays null, so the method returns right after.
					await DeleteProductImage(imageList[selectedImageId], imageView, imageLabel);
					imageList.Remove(selectedImageId);
					totalImageLabel.Text = string.Format("{0} ({1}/{2})", AppResources.UploadedPicture, imageList.Count, MAX_PHOTO_UPLOAD);
				}

				if (file == null)
					return;

				// Counts existing slots before adding to an empty one, so a seventh picture is refused.
				if (!imageList.ContainsKey(selectedImageId) && imageList.Count >= MAX_PHOTO_UPLOAD)
				{
					await DisplayAlert("", string.Format(AppResources.ExceedMaxPhoto, MAX_PHOTO_UPLOAD), "OK");
					return;
				}

				// The picked file's bytes are read up front; edit mode also base64-encodes them
				// for the upload.
				JsonImage img = new JsonImage { imageByte = File.ReadAllBytes(file.Path) };

				if (!imageList.ContainsKey(selectedImageId))
				{
					imageList.Add(selectedImageId, img);
				}
				else
				{
					// Replacing only the bytes keeps the entry's other fields, such as the server
					// id that edit mode uses to delete the old picture.
					var jsonImage = imageList[selectedImageId];
					jsonImage.imageByte = img.imageByte;
					imageList[selectedImageId] = jsonImage;
				}

				UserDialogs.Instance.ShowLoading();

				if (product != null)
				{
					// A newly filled slot holds img with id 0, so only a slot that already held a
					// server image has its old copy deleted first.
					var existingJsonImage = imageList[selectedImageId];
					if (existingJsonImage.id != 0)
					{
						await DeleteProductImage(existingJsonImage, imageView, imageLabel);
					}

					//Upload Image(s)
					string imageBase64 = Convert.ToBase64String(img.imageByte);
					img.attachment = imageBase64;
					// The image travels inside a Category object whose id is the product id, with
					// a fixed name. Null fields are left out of the JSON.
					var entity = new { Category = new Category { id = Convert.ToInt32(product.id), name = "dummy", image = img } };
					var jsonString = JsonConvert.SerializeObject(entity, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });
					var uploadImageResult = await $"{Config.ServerUrl}/api/".AppendPathSegment($"products", false).AppendPathSegment($"picture", false).SetQueryParams(new
					{
						languageID = Config.LanguageID,
					}, nullValueHandling: Flurl.NullValueHandling.Remove).WithOAuthBearerToken(Config.AccessToken).PostStringAsync(jsonString).ReceiveString();
					img = JsonConvert.DeserializeObject<JsonImage>(uploadImageResult);

					// The server's reply replaces the entry, so its id is available for a later
					// delete or replacement.
					imageList[selectedImageId] = img;
				}

				imageLabel.Text = AppResources.Edit;
				totalImageLabel.Text = string.Format("{0} ({1}/{2})", AppResources.UploadedPicture, imageList.Count, MAX_PHOTO_UPLOAD);

				// Clearing the source first makes the view load the new picture. The stream
				// factory opens the file's stream and then disposes the MediaFile.
				imageView.Source = null;
				imageView.Source = ImageSource.FromStream(
							() =>
							{
								var stream = file.GetStream();
								file.Dispose();
								return stream;
							});

				UserDialogs.Instance.HideLoading();
			}
			catch(Exception ex)
			{
				HandleException(ex, "Error");
			}
			finally
			{
				UserDialogs.Instance.HideLoading();
				// Cleared in finally so that later disappearances reset hasAppeared again.
				isPickPhoto = false;
			}
		}

		/// <summary>
		/// In edit mode the picture is deleted on the server by img.id. In both modes the slot goes
		/// back to the "noimage" file and the add-photo label, which makes OnUpload treat it as
		/// empty again.
		/// </summary>
		async Task DeleteProductImage(JsonImage img, CachedImage imageView, Label imageLabel)
		{
			UserDialogs.Instance.ShowLoading();

			if (product != null)
			{
				var deleteImageResult = await $"{Config.ServerUrl}/api/".AppendPathSegment($"products", false).AppendPathSegment($"picture", false).AppendPathSegment($"{img.id}", false).SetQueryParams(new
				{
					languageID = Config.LanguageID
				}, nullValueHandling: Flurl.NullValueHandling.Remove).WithOAuthBearerToken(Config.AccessToken).DeleteAsync();
			}

			imageView.Source = null;
			imageView.Source = ImageSource.FromFile("noimage");
			imageLabel.Text = AppResources.AddPhoto;

			UserDialogs.Instance.HideLoading();
		}

		/// <summary>
		/// Parent ids up to 2 send an empty orderby and get the server's order; higher ids are
		/// ordered by name. Returns null when the reply has no "categories" property.
		/// </summary>
		async Task<List<Category>> GetCategories(int parentID)
		{
			string orderby = "name";
			if (parentID <= 2)
			{
				orderby = "";
			}

			// Only published categories in the current language are requested.
			var result = await $"{Config.ServerUrl}/api/".AppendPathSegment($"categories", false).WithOAuthBearerToken(Config.AccessToken).SetQueryParams(new
			{
				parentId = parentID,
				status = "published",
				orderby = orderby,
				languageID = Config.LanguageID,
				deliveryFilter = "unpublished"
			}, nullValueHandling: Flurl.NullValueHandling.Remove).GetStringAsync();
			JObject output = JsonConvert.DeserializeObject<JObject>(result);
			if (output["categories"] != null)
			{
				List<Category> categories = JsonConvert.DeserializeObject<List<Category>>(output["categories"].ToString());
				return categories;
			}

			return null;
		}

		/// <summary>
		/// Hides every picker below the one being filled, then loads the parent's children. Example
		/// with level 3: pickers 4 to 6 are hidden; if children exist, picker 3 shows them,
		/// lastCategoryLevel becomes 3 and picker 3 takes focus; if none exist, picker 3 is hidden
		/// and lastCategoryLevel becomes 2.
		/// </summary>
		async Task ShowSubcategory(Category parentCategory, Picker picker, int level)
		{
			if (parentCategory == null)
				return;

			// Runs up to 6, the deepest picker.
			for (int i = level + 1; i <= 6; i++)
			{
				string categoryPickerString = string.Format("categoryPicker{0}", i);
				Picker categoryPicker = categoryLayout.FindByName<Picker>(categoryPickerString);
				categoryPicker.IsVisible = false;
			}

			// Null from GetCategories falls into the leaf branch through the null-conditional
			// count.
			List<Category> subcategories = await GetCategories(parentCategory.id);

			//If the category has subcategory
			if (subcategories?.Count > 0)
			{
				lastCategoryLevel = level;

				picker.IsVisible = true;
				picker.ItemsSource = subcategories;

				Device.BeginInvokeOnMainThread(() =>
				{
					// Focus is posted to the main thread so the next level opens for the user
					// right away.
					picker.Focus();
				});
			}
			else
			{
				picker.IsVisible = false;

				// The chosen category is a leaf, so the final choice is the picker above this one.
				lastCategoryLevel = level - 1;
			}
		}		

		/// <summary>
		/// Create mode: validates, turns the user into a vendor if needed, then POSTs the whole
		/// product with its images and product types.
		/// </summary>
		async void Submit()
		{
			try
			{
				if (!Validated())
				{
					return;
				}

				UserDialogs.Instance.ShowLoading();

				// The placeholder text is not sent as a description.
				if (descriptionEditor.Text.Trim().Equals(AppResources.Description))
				{
					descriptionEditor.Text = "";
				}

				//Save Product
				string productDescription = descriptionEditor.Text.Trim();
				// Only the picker at lastCategoryLevel supplies the category, so the product gets
				// one category id.
				string lastCategoryString = string.Format("categoryPicker{0}", lastCategoryLevel);
				Picker lastCategory = categoryLayout.FindByName<Picker>(lastCategoryString);
				Category category = (Category)lastCategory.SelectedItem;
				var categoryIds = new List<int> { category.id};

				string productName = titleEntry.Text.Trim().Length > 0 ? titleEntry.Text.Trim() : "";

				decimal productPrice = 0.00M;
				// Validated only checks that the price is non-empty; text that does not parse
				// gives a price of 0.
				decimal.TryParse(priceEntry.Text.Trim(), out productPrice);
				bool freeShipping = freeShippingCheckbox.IsChecked;
				int productWeightUnitID = ((SelectListItem)weightUnitPicker.SelectedItem).Id;

				int productMinOrderQuantity = 0;
				int productMaxOrderQuantity = 0;

				// Quantities that are not integers default to a minimum of 1 and a maximum of
				// 10000.
				if (!int.TryParse(minimumQuantityEntry.Text.Trim(), out productMinOrderQuantity))
				{
					productMinOrderQuantity = 1;
				}

				if (!int.TryParse(maximumQuantityEntry.Text.Trim(), out productMaxOrderQuantity))
				{
					productMaxOrderQuantity = 10000;
				}

				var productImages = new List<JsonImage>();
				// Every stored image is sent as base64, with its slot number as its id.
				foreach (var pair in imageList)
				{
					string imageBase64 = Convert.ToBase64String(pair.Value.imageByte);

					var productImage = new JsonImage
					{
						id = int.Parse(pair.Key),
						src = null,
						attachment = imageBase64
					};

					productImages.Add(productImage);
				}

				var selectedProductTypes = new List<ProductSpecificationAttribute>();

				foreach (var type in productTypes)
				{
					if (type.IsChecked)
					{
						var productAttribute = new ProductSpecificationAttribute
						{
							attribute_type_id = 0,
							specification_option_id = type.Id,
							allow_filtering = true,
							show_on_product_page = true
						};
						selectedProductTypes.Add(productAttribute);
					}
				}

				// A user with no vendor, or with vendor id 0, is first made a vendor. The result
				// is stored on currentUser so later submits skip this call.
				if (currentUser.vendor == null || (currentUser.vendor != null && currentUser.vendor.Id == 0))
				{
					var newUserResult = await $"{Config.ServerUrl}".AppendPathSegment("api", false).AppendPathSegment($"customers", false).AppendPathSegment("addtovendor", false).AppendPathSegment($"{currentUser.id}", false).SetQueryParams(new
					{
						languageID = Config.LanguageID
					}, nullValueHandling: Flurl.NullValueHandling.Remove).WithOAuthBearerToken(Config.AccessToken).PutStringAsync("").ReceiveString();
					var newVendor = JsonConvert.DeserializeObject<Vendor>(newUserResult);
					currentUser.vendor = newVendor;
					currentUser.vendor_id = newVendor.Id;
				}

				// The product is wrapped in a "Product" property, and null fields are left out
				// when it is serialized.
				var entity = new { Product = new Product
				{
					category_ids = categoryIds,
					vendor_id = currentUser.vendor.Id,
					name = productName,
					price = productPrice,
					weight_measure_id = productWeightUnitID,
					short_description = productDescription,
					order_minimum_quantity = productMinOrderQuantity,
					order_maximum_quantity = productMaxOrderQuantity,
					images = productImages,
					specs = selectedProductTypes,
					allow_customer_reviews = false,
					is_free_shipping = freeShipping,
					disable_buy_button = true,
					StoreIds = new List<int> { Config.SOLRITRA_STORE_ID }
				} };

				var jsonString = JsonConvert.SerializeObject(entity, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings
				{
					NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
				});
				var result = await $"{Config.ServerUrl}".AppendPathSegment("api", false).AppendPathSegment($"products", false).SetQueryParams(new
				{
					languageID = Config.LanguageID
				}, nullValueHandling: Flurl.NullValueHandling.Remove).WithOAuthBearerToken(Config.AccessToken).PostStringAsync(jsonString).ReceiveString();

				var checkResult = JsonConvert.DeserializeObject<JObject>(result);

				UserDialogs.Instance.HideLoading();
				await DisplayAlert(AppResources.Successful, AppResources.ProductUploaded, AppResources.Close);
				// After success, control passes to the header's OnBuy with this page as sender.
				header.OnBuy(this, null);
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

		/// <summary>
		/// In create mode it requires a final category choice: lastCategoryLevel above 0 and a
		/// selection in that picker. Both modes also require a price, a weight unit and at least
		/// one photo. The alerts are not awaited, so false returns while an alert is still showing.
		/// </summary>
		bool Validated()
		{
			string lastCategoryString = string.Format("categoryPicker{0}", lastCategoryLevel);
			Picker lastCategory = categoryLayout.FindByName<Picker>(lastCategoryString);

			if (product == null)
			{
				if (lastCategoryLevel <= 0 || (lastCategory != null && lastCategory.SelectedItem == null))
				{
					DisplayAlert("", $"{AppResources.PleaseEnter} {AppResources.Product}", "OK");
					return false;
				}
			}

			if (priceEntry.Text.Trim().Length == 0)
			{
				DisplayAlert("", string.Format("{0} {1}", AppResources.PleaseEnter, AppResources.Price), "OK");
				return false;
			}

			if (weightUnitPicker.SelectedItem == null)
			{
				DisplayAlert("", $"{AppResources.PleaseSelect} {AppResources.MeasurementUnit}", "OK");
				return false;
			}

			if (imageList.Count() == 0)
			{
				DisplayAlert("", $"{AppResources.ProductPhotoRequired}", "OK");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Fills the form from product and checks the product types that match its specs by option
		/// id.
		/// </summary>
		void DisplayExistingData(List<SelectListItem> weights)
		{
			titleEntry.Text = product.name;

			priceEntry.Text = product.price.ToString();

			weightUnitPicker.SelectedItem = weights.Find(w => w.Id == product.weight_measure_id);

			descriptionEditor.Text = product.short_description;

			minimumQuantityEntry.Text = product.order_minimum_quantity.ToString();
			maximumQuantityEntry.Text = product.order_maximum_quantity.ToString();

			freeShippingCheckbox.IsChecked = product.is_free_shipping;

			foreach (ProductSpecificationAttribute spec in product.specs)
			{
				var productType = productTypes.FirstOrDefault(s => s.Id == spec.specification_option_id);
				if (productType != null)
				{
					productType.IsChecked = true;
				}
			}

			// Images go into slots "1", "2" and so on in the order received, with the same keys in
			// imageList, matching the StyleIds that OnUpload reads.
			int i = 1;

			foreach (var img in product.images)
			{
				string imageString = string.Format("image{0}", i);
				CachedImage imageView = photoLayout.FindByName<CachedImage>(imageString);

				string imageLabelString = string.Format("imageLabel{0}", i);
				Label imageLabel = photoLayout.FindByName<Label>(imageLabelString);

				imageLabel.Text = AppResources.Edit;

				// Existing images load from their src URL, so OnUpload sees a filled slot and
				// offers delete.
				imageView.Source = ImageSource.FromUri(new Uri(img.src));

				if (!imageList.ContainsKey(i.ToString()))
				{
					imageList.Add(i.ToString(), img);
				}

				i++;
			}
		}

		/// <summary>
		/// Edit mode: price and quantities change only when the text parses; otherwise the product
		/// keeps its old values. Photos and specs have already been saved separately.
		/// </summary>
		async void Update()
		{
			try
			{
				if (!Validated())
				{
					return;
				}

				UserDialogs.Instance.ShowLoading();

				//Save Product
				if (descriptionEditor.Text == null || (descriptionEditor.Text != null && descriptionEditor.Text.Trim().Equals(AppResources.Description)))
				{
					descriptionEditor.Text = "";
				}

				product.short_description = descriptionEditor.Text.Trim();
				product.name = titleEntry.Text.Trim();

				decimal productPrice = 0.00M;
				if (decimal.TryParse(priceEntry.Text.Trim(), out productPrice))
				{
					product.price = productPrice;
				}

				int productMinOrderQuantity = 0;
				int productMaxOrderQuantity = 0;

				if (int.TryParse(minimumQuantityEntry.Text.Trim(), out productMinOrderQuantity))
				{
					product.order_minimum_quantity = productMinOrderQuantity;
				}

				if (int.TryParse(maximumQuantityEntry.Text.Trim(), out productMaxOrderQuantity))
				{
					product.order_maximum_quantity = productMaxOrderQuantity;
				}

				product.is_free_shipping = freeShippingCheckbox.IsChecked;

				product.weight_measure_id = ((SelectListItem)weightUnitPicker.SelectedItem).Id;

				//Unnecessary fields for Post
				product.MinMaxQuantity = null;
				// These fields are set to null so NullValueHandling.Ignore leaves them out of the
				// PUT, including images, which SetPictureByAction handles. This changes the shared
				// product object.
				product.PriceFormatted = null;
				product.images = null;
				product.Image = null;

				var entity = new { Product = product };
				var jsonString = JsonConvert.SerializeObject(entity, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });
				var result = await $"{Config.ServerUrl}/api/".AppendPathSegment($"products", false).AppendPathSegment($"{product.id}", false).SetQueryParams(new
				{
					languageID = Config.LanguageID
				}).WithOAuthBearerToken(Config.AccessToken).PutStringAsync(jsonString).ReceiveString();
				var updatedResult = JsonConvert.DeserializeObject<JObject>(result);

				UserDialogs.Instance.HideLoading();
				await DisplayAlert(AppResources.Successful, AppResources.ProductUpdated, AppResources.Close);
				header.OnBuy(this, null);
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

		/// <summary>
		/// DELETEs the product by id, then on success passes control to the header's OnBuy.
		/// </summary>
		async void Delete()
		{
			try
			{
				UserDialogs.Instance.ShowLoading();

				var result = await $"{Config.ServerUrl}/api/".AppendPathSegment($"products", false).AppendPathSegment($"{product.id}", false).SetQueryParams(new
				{
					languageID = Config.LanguageID
				}).WithOAuthBearerToken(Config.AccessToken).DeleteAsync().ReceiveString();
				var deleteResult = JsonConvert.DeserializeObject<JObject>(result);

				UserDialogs.Instance.HideLoading();
				await DisplayAlert(AppResources.Successful, AppResources.ProductDeleted, AppResources.Close);
				header.OnBuy(this, null);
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

		/// <summary>
		/// Checking a box POSTs a new spec for this product and adds the reply to product.specs.
		/// Unchecking finds the spec by option id, DELETEs it by its id and removes it from the
		/// list.
		/// </summary>
		async void InsertDeleteProductSpec(Checkbox checkbox)
		{
			try
			{
				UserDialogs.Instance.ShowLoading();

				var specID = System.Convert.ToInt32(checkbox.Value);
				var productSpecURL = $"{Config.ServerUrl}/api/".AppendPathSegment($"products", false).AppendPathSegment($"spec", false).SetQueryParams(new
				{
					languageID = Config.LanguageID
				}, nullValueHandling: Flurl.NullValueHandling.Remove).WithOAuthBearerToken(Config.AccessToken);

				if (checkbox.IsChecked)
				{
					var entity = new
					{
						ProductSpecificationAttribute = new ProductSpecificationAttribute
						{
							product_id = System.Convert.ToInt32(product.id),
							attribute_type_id = 0,
							specification_option_id = specID,
							allow_filtering = true,
							show_on_product_page = true
						}
					};
					var jsonString = JsonConvert.SerializeObject(entity, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });
					var result = await productSpecURL.PostStringAsync(jsonString).ReceiveString();
					var productSpec = JsonConvert.DeserializeObject<ProductSpecificationAttribute>(result);
					// The option id is set from the checkbox so a later uncheck can find this
					// spec.
					productSpec.specification_option_id = specID;

					product.specs.Add(productSpec);
				}
				else
				{
					var existingProductSpec = product.specs.Where(s => s.specification_option_id == specID).FirstOrDefault();

					await productSpecURL.AppendPathSegment(existingProductSpec.id.ToString()).DeleteAsync().ReceiveString();

					product.specs.Remove(existingProductSpec);
				}

				UserDialogs.Instance.HideLoading();
			}
			catch (Exception ex)
			{
				HandleException(ex, "Error");

				// After an error the page is popped from the navigation stack.
				await Navigation.PopAsync(true);
			}
			finally
			{
				UserDialogs.Instance.HideLoading();
			}
		}
	}
}
