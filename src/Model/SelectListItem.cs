using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Solritra
{
    /// <summary>
    /// A choice in a list, picker, radio group or filter tile. Name, IsChecked and the two colours
    /// raise PropertyChanged, so views follow when code changes them after binding.
    /// </summary>
    public class SelectListItem : INotifyPropertyChanged
    {
        private string _name;
        private bool _isChecked;
        private string _backgroundColor;
        private string _foregroundColor;

        public event PropertyChangedEventHandler PropertyChanged;
        public int Id { get; set; }
        public string Name { get => _name; set => Set(ref _name, value); }
        public string Description { get; set; }
        public decimal Value { get; set; }
        public bool IsChecked { get => _isChecked; set => Set(ref _isChecked, value); }
        public string BackgroundColor { get => _backgroundColor; set => Set(ref _backgroundColor, value); }
        public string ForegroundColor { get => _foregroundColor; set => Set(ref _foregroundColor, value); }
        /// <summary>
        /// False for a row's padding item, which has no name.
        /// </summary>
        public bool IsVisible => !string.IsNullOrEmpty(Name);

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
