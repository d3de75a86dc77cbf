/*
 * Shows a dialog with the command-line syntax and a filled-in example for running one report job.
 * The constructor builds both texts from the job id and keeps the parent window. The parent is
 * dimmed when the dialog loads and restored when it unloads.
 */
using ACE.ReportGui.GuiControls;
using ACE.ReportGui.Properties;
using System.Windows;
using System.Windows.Controls;

namespace ACE.ReportGui.GuiControls
{
    public partial class DialogShowJobCommand : Window
    {
        /// <summary>
        /// The window dimmed while this dialog is open. It can differ from Owner, which is set only
        /// when a non-null owner is passed.
        /// </summary>
        private Window parent;

        public DialogShowJobCommand(Window w, int jobId, string guiName, Window owner)
        {
            InitializeComponent();

            parent = w;

            lblCommand.Content = ReportLanguage.WSSCHEDULE_DIALOG_COMMAND_CMD_TEXT + guiName;
            // The id is joined in as is, so jobId 42 gives "Report -Job 42 -L <user> ...".
            tbCommand.Text = "Report -Job " + jobId + " -L <user> -P <pwd> -Lang <swedish/english/finnish> -Folder <path> [-C <connection>] [-Internal]"; // This command won't be translated and may never change!
            lblExample.Content = ReportLanguage.WSSCHEDULE_DIALOG_COMMAND_EX_TEXT;
            tbExample.Text = "Report -Job " + jobId + " -L john -P 123xyz -Lang english -Folder C:\\temp -Internal"; // This command won't be translated and may never change!

            Title = ReportLanguage.WSSCHEDULE_DIALOG_COMMAND_TITLE_TEXT;

            if (owner != null)
                Owner = owner;
        }

        #region "Methods"

        private void DoOkButton()
        {
            // On a window opened with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return true.
            DialogResult = true;
        }

        #endregion

        #region "Events"

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DoOkButton();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            parent.Opacity = GuiTools.DialogOpacityOff;
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Undoes the dimming from Window_Loaded, whichever way the dialog was closed.
            parent.Opacity = GuiTools.DialogOpacityOn;
        }

        #endregion
    }
}
