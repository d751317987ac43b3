/*
 * Holds per-fertilizer element figures for a list and picks a row template for each. FertilizerPPM
 * is the row model. Only its SecondaryElementPPM and GramsNeeded setters raise PropertyChanged, so
 * only those two values refresh bound views when they change. PPMDataTemplateSelector chooses
 * between two templates by whether a row has a secondary element composition. ElementPH is a plain
 * data record.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Solritra.Clinic
{
    public class FertilizerPPM : INotifyPropertyChanged
    {
        public string Name { get; set; }

        public string Element { get; set; }

        public string SecondaryElement { get; set; }

        public decimal Composition { get; set; }

        public decimal? CompositionSecondaryElement { get; set; }

        public string ElementBaseline { get; set; }

        public string AbsorptionRate { get; set; }

        public int DisplayOrder { get; set; }

        public bool ShowAbsorptionRate { get; set; }

        public string Differences { get; set; }

        public decimal? PPM { get; set; }

        private decimal?  _secondaryElementPPM;

        public decimal? SecondaryElementPPM
        {
            get
            {
                return _secondaryElementPPM;
            }
            set
            {
                _secondaryElementPPM = value;
                OnPropertyChanged();
            }
        }

        private decimal? _grams;

        public decimal? GramsNeeded
        {
            get
            {
                return _grams;
            }
            set
            {
                _grams = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts as the color name Transparent, and the setter raises no PropertyChanged.
        /// </summary>
        private string _bgColor = "Transparent";
        public string BackgroundColor
        {
            get
            {
                return _bgColor;
            }
            set
            {
                _bgColor = value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills propertyName with the calling property's name, so the setters
        /// above pass no argument.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class PPMDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ElementTemplate
        {
            get; set;
        }
        public DataTemplate TraceElementTemplate
        {
            get;set;
        }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The cast throws InvalidCastException for any item that is not a FertilizerPPM.
            var fertPPM = (FertilizerPPM)item;
            // A null CompositionSecondaryElement marks a single-element row. Any value, even zero,
            // selects TraceElementTemplate instead.
            if (!fertPPM.CompositionSecondaryElement.HasValue)
            {
                
                return ElementTemplate;
            }
            else
            {
                return TraceElementTemplate;
            }
        }
    }

    public class ElementPH
    {
        public int ElementId { get; set; }

        public string ElementName { get; set; }

        public decimal PH { get; set; }

        public decimal AbsorptionRate { get; set; }
    }
}
