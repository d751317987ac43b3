using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Solritra.Translation;

namespace Solritra.Common
{
	/// <summary>
	/// {controls:Translate Key}: the AppResources string for Key in the chosen culture.
	/// </summary>
	[ContentProperty("Text")]
	public class TranslateExtension : IMarkupExtension
	{
		public string Text { get; set; }

		public object ProvideValue(IServiceProvider serviceProvider)
		{
			if (Text == null)
				return "";

			return AppResources.ResourceManager.GetString(Text, AppResources.Culture);
		}
	}
}
