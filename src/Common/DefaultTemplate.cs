/*
 * Lays out one fixed-height row with a bound Date on the left and a bound Amount formatted as
 * currency on the right, each filling half the width.
 */
using Xamarin.Forms;
namespace Solritra.Common
{
    public class DefaultTemplate : AbsoluteLayout
    {
        public DefaultTemplate()
        {
            Padding = new Thickness(5);
            HeightRequest = 50;
            var dateLbl = new Label { HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.StartAndExpand };
            var amountLbl = new Label { HorizontalTextAlignment = TextAlignment.End, HorizontalOptions = LayoutOptions.End };
            // With AbsoluteLayoutFlags.All every value is proportional: x 0 pins the label to the
            // left edge, width .5 gives it half the row.
            Children.Add(dateLbl, new Rectangle(0, 0.5, .5, 1), AbsoluteLayoutFlags.All);
            Children.Add(amountLbl, new Rectangle(1, .5, .5, 1), AbsoluteLayoutFlags.All);

            // Both paths resolve by name against the row's BindingContext.
            dateLbl.SetBinding(Label.TextProperty, "Date", stringFormat: "{0:dd MMM yyyy}");
            amountLbl.SetBinding(Label.TextProperty, "Amount", stringFormat: "{0:C2}");
        }
    }
}
