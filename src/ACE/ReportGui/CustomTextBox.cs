using System.Windows.Controls;

namespace ACE.ReportGui
{
    /// <summary>
    /// Custom Textbox to control the input of formula names.
    /// </summary>
    public class FormulaNameTextBox : CustomTextBox
    {
        /// <summary>
        /// Constructor: Set method to use to validate the input of the textbox.
        /// </summary>
        public FormulaNameTextBox()
            : base(GuiTools.IsFormulaChar)
        {
        }
    }

    /// <summary>
    /// Custom Textbox to control the input of comments.
    /// </summary>
    public class CommentTextBox : CustomTextBox
    {
        /// <summary>
        /// Constructor: Set method to use to validate the input of the textbox.
        /// </summary>
        public CommentTextBox()
            : base(GuiTools.IsCommentChar)
        {
        }
    }

    /// <summary>
    /// Custom Textbox to control the input of report names.
    /// </summary>
    public class ReportNameTextBox : CustomTextBox
    {
        /// <summary>
        /// Constructor: Set method to use to validate the input of the textbox.
        /// </summary>
        public ReportNameTextBox()
            : base(GuiTools.IsGuiChar)
        {
        }
    }

    /// <summary>
    /// Custom Textbox to control the input of job names.
    /// </summary>
    public class JobNameTextBox : CustomTextBox
    {
        /// <summary>
        /// Constructor: Set method to use to validate the input of the textbox.
        /// </summary>
        public JobNameTextBox()
            : base(GuiTools.IsGuiChar)
        {
        }
    }

    /// <summary>
    /// Custom Textbox to control the input of filter names.
    /// </summary>
    public class FilterNameTextBox : CustomTextBox
    {
        /// <summary>
        /// Constructor: Set method to use to validate the input of the textbox.
        /// </summary>
        public FilterNameTextBox()
            : base(GuiTools.IsGuiChar)
        {
        }
    }

    /// <summary>
    /// Custom Textbox to control the input of filter values.
    /// </summary>
    public class FilterValueTextBox : CustomTextBox
    {
        /// <summary>
        /// Constructor: Set method to use to validate the input of the textbox.
        /// </summary>
        public FilterValueTextBox()
            : base(GuiTools.IsFormulaChar)
        {
        }
    }

    /// <summary>
    /// Custom Textbox to control the input of numbers.
    /// </summary>
    public class NumberTextBox : CustomTextBox
    {
        /// <summary>
        /// Constructor: Set method to use to validate the input of the textbox.
        /// </summary>
        public NumberTextBox()
            : base(GuiTools.IsIntegerChar)
        {
        }
    }
}
