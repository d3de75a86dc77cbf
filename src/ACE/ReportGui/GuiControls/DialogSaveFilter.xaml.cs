using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using ACE.ReportLib;

namespace ACE.ReportGui.GuiControls
{
  /// <summary>
  /// Saves a filter under a name, personal or global, and publishes a global one to the ticked org
  /// areas. Three uses: a filter converted from a file (File > Convert filter), the filter panel's
  /// settings saved over the selected filter (Save), or saved as a new filter (Save as). A saved
  /// filter keeps its type, since ReportFilterChange3 does not change it.
  /// </summary>
  public partial class DialogSaveFilter : Window
  {
    private const string HiddenParamsQuestion =
      "Some settings of the filter are not shown for this report and time unit and will not be saved. Save anyway?";

    public NamedFilter Filter { get; private set; }

    private Window parent;
    private List<FilterParam> filterParams;
    private NamedFilter previousFilter;
    private NamedFilter convertedFilter;
    private PublishWindow.PublishItem publishItem;

    public DialogSaveFilter(NamedFilter filter, bool numericTermIgnored, Window owner)
    {
      InitializeComponent();
      convertedFilter = filter;
      if (numericTermIgnored) tbNumericTermIgnored.Visibility = Visibility.Visible;
      Init(filter.GuiName, filter.InfoText, owner);
    }

    public DialogSaveFilter(List<FilterParam> filterParams, NamedFilter previous, MainWindow owner)
    {
      InitializeComponent();
      this.filterParams = filterParams;
      // The filter list holds copies: the save is made over the cached filter they copy.
      previousFilter = (previous.Original as NamedFilter) ?? previous;
      Init(previous.GuiName, previous.InfoText, owner);
    }

    public DialogSaveFilter(List<FilterParam> filterParams, MainWindow owner)
    {
      InitializeComponent();
      this.filterParams = filterParams;
      Init("", "", owner);
    }

    private void Init(string name, string infoText, Window owner)
    {
      parent = owner;
      Owner = owner;
      tbFilterName.Text = name;
      tbInfoText.Text = infoText;

      if (previousFilter != null)
      {
        rbPersonal.IsChecked = (previousFilter.FilterType == NamedFilterType.personal);
        rbGlobal.IsChecked = (previousFilter.FilterType == NamedFilterType.global);
        rbPersonal.IsEnabled = false;
        rbGlobal.IsEnabled = false;
      }
      else
      {
        rbPersonal.IsChecked = true;
        rbGlobal.IsEnabled = DbPort.DbCache.AccessFunctions.HasAccessFunction(AccessRight.ReportDialog, "statReport");
      }

      publishItem = new PublishWindow.PublishItem(null, previousFilter,
        (previousFilter != null) ? previousFilter.PublishedAreas : new List<OrgArea>());
      lbPublish.ItemsSource = publishItem.Areas;
    }

    /// <summary>
    /// Save only: settings that will not be saved are those of parameters hidden for the current
    /// time unit and the terms of the selected filter that this report does not have. Returns
    /// false when the user chooses not to save.
    /// </summary>
    public bool CheckForHiddenParams()
    {
      bool hidden = filterParams.Any(fp => !fp.IsEnabled && fp.HasValue)
        || previousFilter.FilterTerms.Any(ft => !filterParams.Any(fp => fp.Term.DbName == ft.Term.DbName));
      return !hidden || GuiTools.ShowYesNoDialog(HiddenParamsQuestion, "");
    }

    private void btnOk_Click(object sender, RoutedEventArgs e)
    {
      NamedFilter filter;
      if (previousFilter != null)
      {
        filter = previousFilter.Clone() as NamedFilter;
      }
      else
      {
        filter = (convertedFilter != null) ? convertedFilter : new NamedFilter();
        filter.FilterType = (rbGlobal.IsChecked == true) ? NamedFilterType.global : NamedFilterType.personal;
      }
      filter.GuiName = tbFilterName.Text.Trim();
      filter.InfoText = tbInfoText.Text;
      if (filterParams != null)
      {
        filter.FilterTerms = filterParams.Where(fp => fp.IsEnabled && fp.HasValue).Select(fp => fp.MakeFilterTerm()).ToList();
      }

      try
      {
        filter.SaveToDb();
      }
      catch (StoredProcedureException ex)
      {
        SetStatus(StoredProcedureReturnStatusText.MapToText(ex));
        return;
      }
      Filter = (previousFilter != null) ? previousFilter : filter;

      if (Filter.FilterType == NamedFilterType.global)
      {
        publishItem.Filter = Filter;
        Transaction trans = new Transaction();
        try
        {
          publishItem.SaveToDb(trans);
          trans.Commit();
        }
        catch (StoredProcedureException ex)
        {
          trans.Rollback();
          SetStatus(StoredProcedureReturnStatusText.MapToText(ex));
          return;
        }
        publishItem.Update();
      }
      DialogResult = true;
    }

    private void tbFilterName_TextChanged(object sender, TextChangedEventArgs e)
    {
      btnOk.IsEnabled = tbFilterName.Text.Trim().Length > 0;
      SetStatus("");
    }

    private void SetStatus(string str)
    {
      tbStatus.Text = str;
      tbStatus.Visibility = (str == "") ? Visibility.Hidden : Visibility.Visible;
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
      if (lbPublish == null)
        return;

      lbPublish.Visibility = Visibility.Visible;
      labelPublish.Visibility = Visibility.Visible;
    }
  }
}
