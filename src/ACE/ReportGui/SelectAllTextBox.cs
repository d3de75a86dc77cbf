using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ACE.ReportGui
{
    /// <summary>
    /// This textbox performs a select all (same as pressing ctrl+a) when needed.
    /// </summary>
    public class SelectAllTextBox : TextBox
    {
        /// <summary>
        /// Constructor: Register the correct event handlers.
        /// </summary>
        public SelectAllTextBox()
        {
            // Handled events are still received (last argument true), so selection works even when
            // inner parts of the template mark them handled.
            this.AddHandler(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(SelectivelyIgnoreMouseButton), true);
            // Selecting on keyboard focus covers tabbing in as well as the focus given by the
            // mouse handler.
            this.AddHandler(UIElement.GotKeyboardFocusEvent, new RoutedEventHandler(SelectAllText), true);
            this.AddHandler(Control.MouseDoubleClickEvent, new RoutedEventHandler(SelectAllText), true);
        }

        /// <summary>
        /// Do the actual select all.
        /// </summary>
        /// <param name="sender">The control that have received focus.</param>
        /// <param name="e">Event arguments.</param>
        private static void SelectAllText(object sender, RoutedEventArgs e)
        {
            // Uses the original source, so only a TextBox that raised the event is selected; other
            // sources are ignored.
            TextBox tb = e.OriginalSource as TextBox;
            if (tb != null)
            {
                tb.SelectAll();
            }
        }

        /// <summary>
        /// Ignore mouse events when not needed (to allow focus change without select all).
        /// </summary>
        /// <param name="sender">The control that sent the mouse event.</param>
        /// <param name="e">Event arguments.</param>
        private static void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            // Clicks land on inner template parts, so the visual tree is walked up to the owning
            // TextBox.
            DependencyObject dependencyObj = e.OriginalSource as UIElement;

            while (dependencyObj != null)
            {
                if (dependencyObj is TextBox)
                {
                    break;
                }
                dependencyObj = VisualTreeHelper.GetParent(dependencyObj);
            }

            if (dependencyObj != null)
            {
                TextBox txtObj = (TextBox)dependencyObj;
                // Only the first click into an unfocused box is swallowed; without it the
                // mouse-down would place the caret and undo the select all done on focus.
                if (!txtObj.IsKeyboardFocusWithin)
                {
                    txtObj.Focus();
                    e.Handled = true;
                }
            }
        }
    }
}
