// Stand-in for the AsNum.XFControls package: a check box with a label and on/off images that runs
// CheckChangedCmd whenever its state changes, whether tapped or set from code.
using System.Windows.Input;
using Xamarin.Forms;

namespace AsNum.XFControls
{
    public class CheckBox : Xamarin.Forms.CheckBox
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(CheckBox));

        public CheckBox()
        {
            CheckedChanged += (sender, e) =>
            {
                if (CheckChangedCmd != null && CheckChangedCmd.CanExecute(e.Value))
                {
                    CheckChangedCmd.Execute(e.Value);
                }
            };
        }

        public bool Checked
        {
            get { return IsChecked; }
            set { IsChecked = value; }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool ShowLabel { get; set; }

        public ImageSource OnImg { get; set; }

        public ImageSource OffImg { get; set; }

        public ICommand CheckChangedCmd { get; set; }
    }
}
