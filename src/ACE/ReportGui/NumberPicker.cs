using System.ComponentModel;

namespace ACE.ReportGui
{
    /// <summary>
    /// A whole number typed in a NumberTextBox; an empty box gives 0. PropertyChanged tells of
    /// every change of SelectedNumber.
    /// </summary>
    public class NumberPicker : NumberTextBox, INotifyPropertyChanged
    {
        public NumberPicker()
        {
            Width = 40;
            TextChanged += (sender, e) =>
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("SelectedNumber"));
                }
            };
        }

        public int SelectedNumber
        {
            get
            {
                int number;
                int.TryParse(Text, out number);
                return number;
            }
            set
            {
                Text = value.ToString();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
