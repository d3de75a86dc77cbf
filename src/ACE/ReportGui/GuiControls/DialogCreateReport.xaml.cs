/*
 * Dialog for creating, copying or renaming a tailored report and choosing whether it is personal
 * or global. One constructor starts a new report in a given collection with a free default name;
 * the other either copies a report or renames it in place. OK saves the report, restoring its old
 * name and scope if the save fails, and for a global report then writes its publications to the
 * selected org areas in one transaction before closing. The publish list is offered only for
 * copies and renames, and the global option only to users with the statReport access function.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using ACE.ReportLib;
using GuiTools = ACE.ReportGui.GuiTools;

namespace ACE.ReportGui.GuiControls
{
  /// <summary>
  /// Interaction logic for DialogCreateReport.xaml
  /// </summary>
  public partial class DialogCreateReport : Window
  {
    public StatCollection Collection { get; set; }
    public TailoredReport Report { get; set; }
    public TailoredReport ReportToCopy { get; set; }

    private Window parent;
    private List<PublishedOrgarea> publishedOrgAreas;
    /// <summary>
    /// Stays false for a brand-new report, so choosing Global then never shows the publish list.
    /// </summary>
    private bool allowPublish = false;

    public DialogCreateReport(Window w, StatCollection collection, Window owner)
    {
      InitializeComponent();
      parent = w;
      Collection = collection;
      Report = null;

      lbStatCollection.Content = GuiTools.ContentQuoteUnderscore (Collection.GuiName);
      
      int i = 0;
      string newName = Properties.ReportLanguage.NEW_REPORT_DEFAULT_NAME_TEXT;
      
      List<string> namesInUse = 
            DbPort.DbCache.AllTailoredReports
            .Where(r => r.Global == false)
            .Select(r => r.GuiName).ToList();

      // Appends a counter until the name is unused among personal reports: if the default name and
      // the default name followed by 1 are both taken, the result ends in 2.
      while (namesInUse.Contains(newName))
      {
        i++;
        newName = Properties.ReportLanguage.NEW_REPORT_DEFAULT_NAME_TEXT + i.ToString();
      }
      
      tbReportName.Text = newName;
      Title = Properties.ReportLanguage.WSCREATE_DIALOG_CREATE_TITLE_TEXT;
      
      if (owner != null) this.Owner = owner;

      Init(false);
    }

    public DialogCreateReport(Window w, TailoredReport report, bool ShouldBeCopied, Window owner)
    {
      InitializeComponent();
      parent = w;
      string name = "";

      if (ShouldBeCopied)
      {
        // copy
        ReportToCopy = report;
        name = report.GuiName + " " + Properties.ReportLanguage.COPY_NOUN_TEXT;
        Title = Properties.ReportLanguage.WSCREATE_DIALOG_COPY_TITLE_TEXT;
        allowPublish = true;
      }
      else
      {
        // rename
        Report = report;
        name = report.GuiName;
        Title = Properties.ReportLanguage.WSCREATE_DIALOG_CREATE_TITLE_TEXT;
        allowPublish = true;
      }
      
      Collection = report.StatCollection;
      lbStatCollection.Content = GuiTools.ContentQuoteUnderscore (Collection.GuiName);
      
      tbReportName.Text = name;
      
      if (owner!= null) this.Owner = owner;
      Init(report.Global && !ShouldBeCopied);
    }
    
    private void Init (bool global)
    {
      // check if user has the right to publish reports
      bool statReportAccessRight = DbPort.DbCache.AccessFunctions.HasAccessFunction( AccessRight.ReportDialog, "statReport");

      // Starts as personal or global as the report being renamed is; a new report or a copy
      // starts personal.
      if (global)
        rbGlobal.IsChecked = true;
      else
        rbPersonal.IsChecked = true;

      if (statReportAccessRight)
      {
        rbGlobal.IsEnabled = true;
      }
      else
      {
        rbGlobal.IsEnabled = false;
      }
      
      // create publishing list
      publishedOrgAreas = new List<PublishedOrgarea>();

      // One entry for each org area the user has direct access to, all unselected at first.
      foreach ( OrgArea oa in DbPort.DbCache.ReportAccessAreas.AccessDirectOrgAreas())
      {
        publishedOrgAreas.Add (
          new PublishedOrgarea
          {
            OrgArea = oa,
            IsSelected = false 
          });
      }

      lbPublish.ItemsSource = publishedOrgAreas;
    }

    private void DoOkButton()
    {
      // Trimmed so that a whitespace-only name, which still enables OK, is rejected here.
      String name = tbReportName.Text.Trim();

      // disallow entering only whitespace
      if (name == "")
      {
        SetStatus(Properties.ReportLanguage.INVALID_REPORT_NAME_TEXT);
        return;
      }
      
      // save new name and publication
      if (Report == null)
      {
        // rename copied or create new
        if (ReportToCopy != null)
        {
          // Report becomes the copy, so the name and scope set below apply to it and not to
          // ReportToCopy.
          Report = ReportToCopy.Copy(); // setting the new report before changing GuiName and Global bool
        }
        else
        {
          // create new
          Report = new TailoredReport();
          Report.StatCollection = Collection;
          // A new report takes the time unit of the collection's first unit and the first tailored
          // layout; both lists must be non-empty or the indexing throws.
          Report.TimeUnit = Collection.Units[0].TimeUnit;
          Report.Media = Collection.Media;
          Report.Layout = DbPort.DbCache.AllTailoredLayouts[0]; // we need a default layout for every new report...
        }
      }

      // Kept so the in-memory report can be restored if saving fails.
      string oldName = Report.GuiName;
      bool oldGlobal = Report.Global;
      Report.GuiName = name;
      // IsChecked is a nullable bool, so only an explicit true counts as global.
      Report.Global = (rbGlobal.IsChecked == true);

			try
			{
      	// A failed save stops here, before any publication is written, and the report keeps
      	// its old name and scope.
      	Report.SaveToDb();
      }
      catch (StoredProcedureException ex)
      {
        Report.GuiName = oldName;
        Report.Global = oldGlobal;
        SetStatus (StoredProcedureReturnStatusText.MapToText(ex));
        return;
      }

      try
      {
        // also publish report
        if (Report.Global == true)
        {
          // Only selected areas are added, each through ReportPublicationAdd on the shared
          // transaction, and the report's in-memory publication state is updated only after Commit
          // returns.
          List<OrgArea> publishedAreas = new List<OrgArea>();
          // update publication within a transaction
          Transaction trans = new Transaction();
          foreach (PublishedOrgarea poa in publishedOrgAreas)
          {
            if (poa.IsSelected)
            {
              publishedAreas.Add(poa.OrgArea);
              DbPort.ReportPublicationAdd(trans, Report.Id, poa.OrgArea.DbName);
            }
          }
          trans.Commit();

          Report.PublishedAreas = publishedAreas;
          Report.Published = (publishedAreas.Count() > 0); // on = "there is at least one org area checked"
        }
        // A personal report skips publishing and closes right away; a publication failure leaves
        // the dialog open with the error, though the report itself is already saved.
        DialogResult = true;
      }
      catch (StoredProcedureException ex)
      {
        SetStatus(StoredProcedureReturnStatusText.MapToText(ex));
      }
    }

    private void btnOk_Click(object sender, RoutedEventArgs e)
    {
      DoOkButton();
    }

    private void tbReportName_TextChanged(object sender, TextChangedEventArgs e)
    {
     if (tbReportName.Text.Length > 0)
      {
        ResetStatus();
        btnOk.IsEnabled = true;
      }
      else
      {
        btnOk.IsEnabled = false;
      }
    }
    
    private void SetStatus(String str)
    {
      tbStatus.Text = str;
      tbStatus.Visibility = Visibility.Visible;
    }

    private void ResetStatus()
    {
      tbStatus.Text = "";
      // Hidden rather than Collapsed keeps the status line's space in the layout.
      tbStatus.Visibility = Visibility.Hidden;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      parent.Opacity = GuiTools.DialogOpacityOff;
    }

    private void Window_Unloaded(object sender, RoutedEventArgs e)
    {
      parent.Opacity = GuiTools.DialogOpacityOn;
    }

    private void rbPersonal_Checked(object sender, RoutedEventArgs e)
    {
      // if we are called from the constructor, we are too early
      if (lbPublish == null)
        return;

      lbPublish.Visibility = Visibility.Hidden;
      labelPublish.Visibility = Visibility.Hidden;
    }

    private void rbGlobal_Checked(object sender, RoutedEventArgs e)
    {
      // if we are called from the constructor, we are too early
      if (lbPublish == null)
        return;

      // Global shows the publishing controls only when publishing is allowed; Personal always
      // hides them.
      if (allowPublish)
      {
        lbPublish.Visibility = Visibility.Visible;
        labelPublish.Visibility = Visibility.Visible;
      }
    }

    /// <summary>
    /// Row item bound to lbPublish; DoOkButton publishes the report to every area whose IsSelected
    /// is true.
    /// </summary>
    public class PublishedOrgarea
    {
      public OrgArea OrgArea { get; set; }
      public bool IsSelected { get; set; }
    }
  } // class
} // namespace
