/*
 * Builds a horizontal hours:minutes editor from two NumberTextBox controls. Each box is bound
 * two-way to the Hours or Minutes property of a private TimeHandler. The handler's "Updated"
 * notification is passed on as a change of SelectedTime. Setting SelectedTime calls
 * TimeHandler.SetTime, and the new values reach the text boxes through the bindings.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ACE.ReportGui
{
    /// <summary>
    /// Time of day typed as hours and minutes, kept in a TimeHandler. PropertyChanged tells of
    /// every change of SelectedTime.
    /// </summary>
    public class TimePicker : StackPanel, INotifyPropertyChanged
    {
        private TimeHandler timeHandler = new TimeHandler();

        public TimePicker()
        {
            Orientation = Orientation.Horizontal;
            Children.Add(MakeTextBox("Hours"));
            Children.Add(new TextBlock { Text = ":", VerticalAlignment = VerticalAlignment.Center });
            Children.Add(MakeTextBox("Minutes"));
            timeHandler.PropertyChanged += (sender, e) =>
            {
                // Other property names from the handler are ignored; the null check skips raising
                // the event when nobody has subscribed.
                if (e.PropertyName == "Updated" && PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("SelectedTime"));
                }
            };
        }

        /// <summary>
        /// Today's date with the time shown.
        /// </summary>
        public DateTime SelectedTime
        {
            get
            {
                // Hours "9", Minutes "05" and Seconds "0" give today at 09:05:00. int.Parse throws
                // FormatException if any of these strings is empty or not a number.
                return DateTime.Today.Add(new TimeSpan(int.Parse(timeHandler.Hours), int.Parse(timeHandler.Minutes), int.Parse(timeHandler.Seconds)));
            }
            set
            {
                timeHandler.SetTime(value);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private TextBox MakeTextBox(string timeComponent)
        {
            // MaxLength only limits typing to two characters.
            TextBox textBox = new NumberTextBox { Width = 24, MaxLength = 2 };
            textBox.SetBinding(TextBox.TextProperty, new Binding(timeComponent) { Source = timeHandler, Mode = BindingMode.TwoWay });
            return textBox;
        }
    }
}
