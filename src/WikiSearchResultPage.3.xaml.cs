using Plugin.Settings;
using Solritra.Common;
using Solritra.Translation;
using Xamarin.Forms;

namespace Solritra
{
    public partial class WikiSearchResultPage : BasePage
    {
        /// <summary>
        /// Layout and bindings come from the XAML; this constructor sets no binding context.
        /// </summary>
        public WikiSearchResultPage()
        {
            // Must run first: it builds the controls declared in the XAML, including ResultList.
            InitializeComponent();
        }
    }
}
