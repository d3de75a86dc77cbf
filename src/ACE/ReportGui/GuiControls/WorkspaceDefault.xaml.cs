/*
 * WPF user control that only loads its XAML layout and keeps a reference to the application's main
 * window.
 */
using System.Windows.Controls;

namespace ACE.ReportGui.GuiControls {
    /// <summary>
    /// Interaction logic for WorkspaceDefault.xaml.
    /// </summary>
    public partial class WorkspaceDefault : UserControl {
        /// <summary>
        /// Set before the constructor body runs; the cast throws if the current main window isn't a
        /// MainWindow.
        /// </summary>
        private MainWindow mainWindow = (MainWindow) System.Windows.Application.Current.MainWindow;

        public WorkspaceDefault() => InitializeComponent();
    }
}
