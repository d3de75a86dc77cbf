// Stand-in for the report viewer control: it keeps the settings the caller makes and shows the
// rows of the report source that its record selection selects in a plain grid, with no layout.

using System.Data;
using System.Windows.Controls;
using CrystalDecisions.CrystalReports.Engine;

namespace SAPBusinessObjects.WPF.Viewer
{
	public class CrystalReportsViewer : ContentControl
	{
		public CrystalReportsViewer()
		{
			ViewerCore = new ViewerCore(this);
		}

		public ViewerCore ViewerCore { get; private set; }

		/// <summary>
		/// In this stub these switches, like the ViewerCore settings, are only stored and change
		/// nothing shown, unlike the library's viewer, whose toolbar, buttons and status bar follow
		/// them.
		/// </summary>
		public bool EnableToolTips { get; set; }
		public bool? MatchCase { get; set; }
		public bool? MatchWholeWord { get; set; }
		public bool ShowCopyButton { get; set; }
		public bool ShowExportButton { get; set; }
		public bool ShowGoToPageButton { get; set; }
		public bool ShowLogo { get; set; }
		public bool ShowNextPageButton { get; set; }
		public bool ShowOpenFileButton { get; set; }
		public bool ShowPrevPageButton { get; set; }
		public bool ShowPrintButton { get; set; }
		public bool ShowRefreshButton { get; set; }
		public bool ShowSearchTextButton { get; set; }
		public bool ShowStatusbar { get; set; }
		public bool ShowToggleSidePanelButton { get; set; }
		public bool ShowToolbar { get; set; }
	}

	public class ViewerCore
	{
		private readonly CrystalReportsViewer viewer;
		private object reportSource;

		internal ViewerCore(CrystalReportsViewer viewer)
		{
			this.viewer = viewer;
		}

		public int ZoomFactor { get; set; }
		public bool EnableDrillDown { get; set; }
		public bool EnableRefresh { get; set; }
		public int AllowedExportFormats { get; set; }

		public object ReportSource
		{
			get { return reportSource; }
			set
			{
				reportSource = value;
				DataSet data = value is ReportDocument ? ((ReportDocument)value).SelectedData() : null;
				viewer.Content = data == null || data.Tables.Count == 0 ? null
					: new DataGrid { ItemsSource = data.Tables[0].DefaultView, IsReadOnly = true };
			}
		}
	}
}
