using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using ACE.ReportLib;
using ACE.ReportGui.Properties;
using PublishedOrgarea = ACE.ReportGui.GuiControls.DialogCreateReport.PublishedOrgarea;

namespace ACE.ReportGui
{
  /// <summary>
  /// Tools > Publish (all of the user's global reports and filters) or the Publish button of the
  /// modify workspace (one report): the org areas each is published to. OK adds and removes the
  /// publications that changed, all in one transaction.
  /// </summary>
  public partial class PublishWindow : Window
  {
    private Window parent;
    private List<PublishItem> items = new List<PublishItem>();

    public PublishWindow(Window w, TailoredReport report)
    {
      InitializeComponent();
      parent = w;
      Owner = w;

      string user = ReportUser.CurrentUser.UserName;
      if (report != null)
      {
        items.Add(new PublishItem(report, null, report.PublishedAreas));
      }
      else
      {
        foreach (TailoredReport r in DbPort.DbCache.AllTailoredReports.Where(r => r.Global && r.CreatorAgentName == user))
        {
          items.Add(new PublishItem(r, null, r.PublishedAreas));
        }
        foreach (NamedFilter f in DbPort.DbCache.AllFilters)
        {
          if (f.FilterType == NamedFilterType.global && f.CreatorAgentName == user)
          {
            items.Add(new PublishItem(null, f, f.PublishedAreas));
          }
        }
      }

      lbItems.ItemsSource = items;
      if (items.Count > 0)
      {
        lbItems.SelectedIndex = 0;
      }
    }

    private void lbItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      PublishItem item = lbItems.SelectedItem as PublishItem;
      lbPublish.ItemsSource = (item == null) ? null : item.Areas;
    }

    private void btnOk_Click(object sender, RoutedEventArgs e)
    {
      Transaction trans = new Transaction();
      try
      {
        foreach (PublishItem item in items)
        {
          item.SaveToDb(trans);
        }
        trans.Commit();
      }
      catch (StoredProcedureException ex)
      {
        trans.Rollback();
        tbStatus.Text = StoredProcedureReturnStatusText.MapToText(ex);
        tbStatus.Visibility = Visibility.Visible;
        return;
      }

      foreach (PublishItem item in items)
      {
        item.Update();
      }
      DialogResult = true;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      parent.Opacity = GuiTools.DialogOpacityOff;
    }

    private void Window_Unloaded(object sender, RoutedEventArgs e)
    {
      parent.Opacity = GuiTools.DialogOpacityOn;
    }

    /// <summary>
    /// A global report or filter, with a tick box per org area of the user's direct access. Also
    /// used by DialogSaveFilter for the filter it saves.
    /// </summary>
    public class PublishItem
    {
      public TailoredReport Report { get; set; }
      public NamedFilter Filter { get; set; }
      public string Kind { get { return (Report != null) ? ReportLanguage.REPORT_GLOBAL_TEXT : ReportLanguage.FILTER_GLOBAL_TEXT; } }
      public string GuiName { get { return (Report != null) ? Report.GuiName : Filter.GuiName; } }
      public List<OrgArea> PublishedAreas { get; private set; }
      public List<PublishedOrgarea> Areas { get; private set; }

      public PublishItem(TailoredReport report, NamedFilter filter, List<OrgArea> publishedAreas)
      {
        Report = report;
        Filter = filter;
        PublishedAreas = publishedAreas;
        Areas = DbPort.DbCache.ReportAccessAreas.AccessDirectOrgAreas()
          .Select(oa => new PublishedOrgarea { OrgArea = oa, IsSelected = PublishedAreas.Any(a => a.DbName == oa.DbName) })
          .ToList();
      }

      /// <summary>
      /// Adds the ticked areas that are not published yet and removes the published ones that
      /// are no longer ticked.
      /// </summary>
      public void SaveToDb(Transaction trans)
      {
        foreach (PublishedOrgarea poa in Areas)
        {
          bool wasPublished = PublishedAreas.Any(a => a.DbName == poa.OrgArea.DbName);
          if (poa.IsSelected && !wasPublished)
          {
            if (Report != null) DbPort.ReportPublicationAdd(trans, Report.Id, poa.OrgArea.DbName);
            else DbPort.ReportFilterPublicationAdd(trans, Filter.Id, poa.OrgArea.DbName);
          }
          else if (!poa.IsSelected && wasPublished)
          {
            if (Report != null) DbPort.ReportPublicationDel(trans, Report.Id, poa.OrgArea.DbName);
            else DbPort.ReportFilterPublicationDel(trans, Filter.Id, poa.OrgArea.DbName);
          }
        }
      }

      /// <summary>
      /// After the commit: areas outside the user's direct access stay as they were. The editor's
      /// copy of a report passes the new state on to the report the cache holds.
      /// </summary>
      public void Update()
      {
        PublishedAreas = PublishedAreas
          .Where(a => !Areas.Any(poa => poa.OrgArea.DbName == a.DbName))
          .Concat(Areas.Where(poa => poa.IsSelected).Select(poa => poa.OrgArea)).ToList();
        if (Report != null)
        {
          Report.PublishedAreas = PublishedAreas;
          Report.Published = PublishedAreas.Count > 0;
          if (Report.Original is TailoredReport cached)
          {
            cached.PublishedAreas = PublishedAreas;
            cached.Published = Report.Published;
          }
        }
        else
        {
          Filter.PublishedAreas = PublishedAreas;
          Filter.Published = PublishedAreas.Count > 0;
        }
      }
    }
  }
}
