using System.IO;
using System.Linq;

namespace ACE.ReportGui
{
    /// <summary>
    /// Custom Textbox to control the input of file and folder names: characters a file name may
    /// not hold are refused.
    /// </summary>
    public class CustomFileTextBox : CustomTextBox
    {
        private static char[] invalidChars = Path.GetInvalidFileNameChars();

        public CustomFileTextBox()
            : base(b => !invalidChars.Contains((char)b))
        {
        }
    }
}
