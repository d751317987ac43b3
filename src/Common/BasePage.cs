using Acr.UserDialogs;
using Solritra.Common;
using Xamarin.Forms;

namespace Solritra.Common
{
    public class BasePage : ContentPage
    {
        public BasePage()
        {

        }

        IUserDialogs _userDialogs;

        public IUserDialogs UserDialogs
        {
            get
            {
                // Resolves the dialog service on first access and reuses it afterwards, so a page
                // that never shows dialogs never resolves it.
                return _userDialogs = _userDialogs ?? this.Resolve<IUserDialogs>();
            }
        }
    }
}
