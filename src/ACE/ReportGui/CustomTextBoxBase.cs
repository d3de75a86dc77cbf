using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ACE.ReportGui
{
    /// <summary>
    /// Base of the text boxes in CustomTextBox.cs: typed or pasted text is refused when one of its
    /// characters fails the check the subclass passes.
    /// </summary>
    public class CustomTextBox : TextBox
    {
        private static Encoding iso8859_1 = Encoding.GetEncoding(28591);
        private CheckIfCharIsOkFunction isCharOk;

        public CustomTextBox(CheckIfCharIsOkFunction isCharOk)
        {
            this.isCharOk = isCharOk;
            PreviewTextInput += (sender, e) => e.Handled = !IsTextOk(e.Text);
            // A space does not always raise PreviewTextInput, so it is checked as a key too.
            PreviewKeyDown += (sender, e) => { if (e.Key == Key.Space) e.Handled = !IsTextOk(" "); };
            DataObject.AddPastingHandler(this, OnPasting);
        }

        /// <summary>
        /// Changes the check, e.g. to GuiTools.IsFloatChar for a FLOAT term.
        /// </summary>
        public void Update(CheckIfCharIsOkFunction isCharOk)
        {
            this.isCharOk = isCharOk;
        }

        private bool IsTextOk(string text)
        {
            foreach (byte b in iso8859_1.GetBytes(text))
            {
                if (!isCharOk(b))
                {
                    return false;
                }
            }
            return true;
        }

        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            string text = e.DataObject.GetData(DataFormats.UnicodeText) as string;
            if (text == null || !IsTextOk(text))
            {
                e.CancelCommand();
            }
        }
    }
}
