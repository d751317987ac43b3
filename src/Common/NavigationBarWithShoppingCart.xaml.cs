/*
 * A reusable navigation bar whose three bindable properties (title, back-button visibility, cart
 * visibility) copy each new value straight into named XAML elements through their change
 * callbacks. SetCount shows the summed cart quantity in a badge that hides at zero. The back
 * handler either replaces the app root with a fresh buy page when the login page is on top, or
 * pops the modal stack first and the navigation stack otherwise. Tapping the cart pushes the
 * shopping cart page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FormsPlugin.Iconize;
using Microsoft.Azure.Mobile.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Solritra.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationBarWithShoppingCart : ContentView
    {
        /// <summary>
        /// The change callback runs only when the value actually changes, so the default empty
        /// title is never copied into the label.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(NavigationBarWithShoppingCart), "", BindingMode.TwoWay, null, OnTitlePropertyChanged);

        public static readonly BindableProperty BackButtonVisibleProperty = BindableProperty.Create("BackButtonVisible", typeof(bool), typeof(NavigationBarWithShoppingCart), false, BindingMode.TwoWay, null, OnBackButtonVisiblePropertyChanged);

        /// <summary>
        /// Defaults to true, but as with the title, the callback does not run for the default, so
        /// the cart's XAML visibility holds until this is set.
        /// </summary>
        public static readonly BindableProperty ShoppingCartVisibleProperty = BindableProperty.Create("ShoppingCartVisible", typeof(bool), typeof(NavigationBarWithShoppingCart), true, BindingMode.TwoWay, null, OnShoppingCartVisiblePropertyChanged);

        public NavigationBarWithShoppingCart()
        {
            InitializeComponent();
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public bool BackButtonVisible
        {
            get { return (bool)GetValue(BackButtonVisibleProperty); }
            set { SetValue(BackButtonVisibleProperty, value); }
        }

        public bool ShoppingCartVisible
        {
            get { return (bool)GetValue(ShoppingCartVisibleProperty); }
            set { SetValue(ShoppingCartVisibleProperty, value); }
        }

        static void OnTitlePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as NavigationBarWithShoppingCart;
            var title = newValue?.ToString();

            control.titleLabel.Text = title;
        }

        static void OnBackButtonVisiblePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as NavigationBarWithShoppingCart;
            control.backButton.IsVisible = (bool)newValue;
        }

        static void OnShoppingCartVisiblePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as NavigationBarWithShoppingCart;
            control.shoppingCart.IsVisible = (bool)newValue;
        }

        public void SetCount(List<ShoppingCartItem> cartItems)
        {
            // Null quantities are skipped by the nullable Sum, so quantities 2, null and 3 give 5,
            // and an empty list gives 0.
            var count = cartItems.Sum(c => c.quantity).GetValueOrDefault();
            // Badge and number hide together at zero, though the text is still updated.
            badgeCircle.IsVisible = count > 0;
            cartCountLabel.IsVisible = count > 0;
            cartCountLabel.Text = $"{count}";
        }

        public void OnBack(object sender, EventArgs e)
        {
            var navPage = Application.Current.MainPage as NavigationPage;
            // Only applies when the root is a NavigationPage whose visible page is the login page.
            if (navPage != null && navPage.CurrentPage.GetType() == typeof(LoginPage))
            {
                Analytics.TrackEvent("Login or Register Cancelled");
                var iNavigationPage = new IconNavigationPage(new BuyPage())
                {
                    Style = (Style)Application.Current.Resources["NaviBarStyle"]
                };

                // Replacing MainPage discards the whole existing stack rather than popping back.
                Application.Current.MainPage = iNavigationPage;
            }
            else
            {
                // A modal page sits above the navigation stack, so it is closed first; neither pop
                // is awaited.
                if (Navigation.ModalStack.Count > 0)
                {
                    Navigation.PopModalAsync();
                }
                else
                {
                    Navigation.PopAsync();
                }
            }
        }

        private void Cart_OnTapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new ShoppingCartPage());
        }
    }
}
