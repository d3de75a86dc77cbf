/*
 * Wraps the WPF System.Windows.MessageBox so that a window is dimmed while a modal message box is
 * open. Each Show overload sets a window's Opacity to GuiTools.DialogOpacityOff, makes the
 * blocking WPF call, then sets Opacity to GuiTools.DialogOpacityOn and returns the user's choice.
 * Overloads without an owner dim the window stored by SetApplication, so SetApplication must be
 * called before any of them. Overloads that take an owner dim that window instead and also pass it
 * to WPF as the dialog's owner.
 */
using System.Windows;

namespace ACE.ReportGui
{
    public static class MessageBox
    {
        /// <summary>
        /// Every owner-less overload reads this field. It stays null until SetApplication runs, and
        /// until then those overloads throw NullReferenceException at the first Opacity assignment,
        /// before any dialog appears.
        /// </summary>
        private static Window application;
        /// <summary>
        /// Replaces any window set earlier, so later owner-less calls dim the new window. Only the
        /// reference is stored, so the window's Opacity is read and written on each call.
        /// </summary>
        public static void SetApplication(Window application)
        {
            MessageBox.application = application;
        }
        /// <summary>
        /// Uses an empty caption, the OK button and the Asterisk icon. Afterwards Opacity is set to
        /// DialogOpacityOn rather than back to the window's earlier value, so a window that started
        /// at any other opacity ends at DialogOpacityOn. As with any WPF Opacity change, the call
        /// must run on the thread that owns the window.
        /// </summary>
        public static MessageBoxResult Show(string message)
        {
            // The window is dimmed before the call because the WPF Show blocks until the user
            // closes the box. The line after it runs only once the box is closed.
            application.Opacity = GuiTools.DialogOpacityOff;
            MessageBoxResult res = System.Windows.MessageBox.Show(message, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            application.Opacity = GuiTools.DialogOpacityOn;
            return res;
        }
        public static MessageBoxResult Show(string message, string caption)
        {
            application.Opacity = GuiTools.DialogOpacityOff;
            MessageBoxResult res = System.Windows.MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            application.Opacity = GuiTools.DialogOpacityOn;
            return res;
        }
        /// <summary>
        /// When no icon is passed, every overload here uses Asterisk, whereas the WPF method itself
        /// defaults to no icon.
        /// </summary>
        public static MessageBoxResult Show(string message, string caption, MessageBoxButton messageBoxButton)
        {
            application.Opacity = GuiTools.DialogOpacityOff;
            MessageBoxResult res = System.Windows.MessageBox.Show(message, caption, messageBoxButton, MessageBoxImage.Asterisk);
            application.Opacity = GuiTools.DialogOpacityOn;
            return res;
        }
        public static MessageBoxResult Show(string message, string caption, MessageBoxButton messageBoxButton, MessageBoxImage icon)
        {
            application.Opacity = GuiTools.DialogOpacityOff;
            MessageBoxResult res = System.Windows.MessageBox.Show(message, caption, messageBoxButton, icon);
            application.Opacity = GuiTools.DialogOpacityOn;
            return res;
        }
        /// <summary>
        /// The MessageBoxResult argument is the default result handed to WPF. The value returned is
        /// still whatever the user chose.
        /// </summary>
        public static MessageBoxResult Show(string message, string caption, MessageBoxButton messageBoxButton, MessageBoxImage icon, MessageBoxResult messageBoxResult)
        {
            application.Opacity = GuiTools.DialogOpacityOff;
            MessageBoxResult res = System.Windows.MessageBox.Show(message, caption, messageBoxButton, icon, messageBoxResult);
            application.Opacity = GuiTools.DialogOpacityOn;
            return res;
        }
        public static MessageBoxResult Show(string message, string caption, MessageBoxButton messageBoxButton, MessageBoxImage icon, MessageBoxResult messageBoxResult, MessageBoxOptions messageBoxOptions)
        {
            application.Opacity = GuiTools.DialogOpacityOff;
            MessageBoxResult res = System.Windows.MessageBox.Show(message, caption, messageBoxButton, icon, messageBoxResult, messageBoxOptions);
            application.Opacity = GuiTools.DialogOpacityOn;
            return res;
        }
        /// <summary>
        /// Overloads with an owner never touch the stored application window, so they work even
        /// before SetApplication is called. Only owner is dimmed and restored, and it must not be
        /// null because its Opacity is set before WPF sees it.
        /// </summary>
        public static MessageBoxResult Show(Window owner, string message)
        {
            owner.Opacity = GuiTools.DialogOpacityOff;
            MessageBoxResult res = System.Windows.MessageBox.Show(owner, message, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            owner.Opacity = GuiTools.DialogOpacityOn;
            return res;
        }
        public static MessageBoxResult Show(Window owner, string message, string caption)
        {
            owner.Opacity = GuiTools.DialogOpacityOff;
            MessageBoxResult res = System.Windows.MessageBox.Show(owner, message, caption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            owner.Opacity = GuiTools.DialogOpacityOn;
            return res;
        }
        public static MessageBoxResult Show(Window owner, string message, string caption, MessageBoxButton messageBoxButton)
        {
            owner.Opacity = GuiTools.DialogOpacityOff;
            MessageBoxResult res = System.Windows.MessageBox.Show(owner, message, caption, messageBoxButton, MessageBoxImage.Asterisk);
            owner.Opacity = GuiTools.DialogOpacityOn;
            return res;
        }
        public static MessageBoxResult Show(Window owner, string message, string caption, MessageBoxButton messageBoxButton, MessageBoxImage icon)
        {
            owner.Opacity = GuiTools.DialogOpacityOff;
            MessageBoxResult res = System.Windows.MessageBox.Show(owner, message, caption, messageBoxButton, icon);
            owner.Opacity = GuiTools.DialogOpacityOn;
            return res;
        }
        public static MessageBoxResult Show(Window owner, string message, string caption, MessageBoxButton messageBoxButton, MessageBoxImage icon, MessageBoxResult messageBoxResult)
        {
            owner.Opacity = GuiTools.DialogOpacityOff;
            MessageBoxResult res = System.Windows.MessageBox.Show(owner, message, caption, messageBoxButton, icon, messageBoxResult);
            owner.Opacity = GuiTools.DialogOpacityOn;
            return res;
        }
        public static MessageBoxResult Show(Window owner, string message, string caption, MessageBoxButton messageBoxButton, MessageBoxImage icon, MessageBoxResult messageBoxResult, MessageBoxOptions messageBoxOptions)
        {
            owner.Opacity = GuiTools.DialogOpacityOff;
            MessageBoxResult res = System.Windows.MessageBox.Show(owner, message, caption, messageBoxButton, icon, messageBoxResult, messageBoxOptions);
            owner.Opacity = GuiTools.DialogOpacityOn;
            return res;
        }
    }
}
