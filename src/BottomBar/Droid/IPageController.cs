/*
 * Declares what an Android page controller exposes: a container area, a flag to ignore it,
 * observable children and appearance notifications.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace BottomBar.Droid
{
    public interface IPageController
    {
        Rectangle ContainerArea { get; set; }

        bool IgnoresContainerArea { get; set; }

        ObservableCollection<Element> InternalChildren { get; }

        void SendAppearing();

        void SendDisappearing();
    }
}
