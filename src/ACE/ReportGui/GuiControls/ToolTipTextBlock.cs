/*
 * A tooltip text block that wraps its text and caps its size at 500 by 400.
 */
using System.Windows;
using System.Windows.Controls;

namespace ACE.ReportGui.GuiControls
{
    public class ToolTipTextBlock : TextBlock
    {
        public ToolTipTextBlock()
        {
            this.MaxWidth = 500;
            this.MaxHeight = 400;
            TextWrapping = System.Windows.TextWrapping.Wrap;
        }
    }
}
