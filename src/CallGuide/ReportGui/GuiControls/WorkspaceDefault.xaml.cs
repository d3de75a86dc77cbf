/*
 * Defines a user control that loads its XAML layout and keeps a reference to the application's
 * main window, taken when the control is built.
 */
#region Using Directives

using System.Windows;
using System.Windows.Controls;

using System.Windows.Threading;
using System.Windows.Automation.Peers;
using System.Windows.Automation;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

using ActiproSoftware.Windows.Controls.Docking;
using Microsoft.Win32;

using ACE.ReportLib;
using ACE.ReportEngine;

#endregion

namespace ACE.ReportGui.GuiControls
{
    public partial class WorkspaceDefault : UserControl
    {
        #region Variables

        #region MainWindow
        /// <summary>
        /// Set before the constructor body runs; the cast throws if the main window is some other
        /// type.
        /// </summary>
        MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
        #endregion
        #endregion

        #region Constructor
        public WorkspaceDefault()
        {
            // Builds the XAML content so named elements exist before use.
            InitializeComponent();
        }
        #endregion
    }
}
