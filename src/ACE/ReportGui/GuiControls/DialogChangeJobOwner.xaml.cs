/*
 * Modal dialog that lets the user pick a new owner for a report job. The constructor captures the
 * job id and the org-area value string of the job's filter (empty when it has none), then loads
 * the valid owners from the database into the list. Selecting one stores it in NewOwner and
 * enables OK, which closes the dialog with a true result. While the dialog is loaded, the window
 * passed as w is dimmed.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using GuiTools                            = ACE.ReportGui.GuiTools;
using ReportJob                           = ACE.ReportLib.ReportJob;
using ReportJobValidOwner                 = ACE.ReportLib.ReportJobValidOwner;
using StoredProcedureException            = ACE.ReportLib.StoredProcedureException;
using DbPort                              = ACE.ReportLib.DbPort;

namespace ACE.ReportGui.GuiControls
{
  public partial class DialogChangeJobOwner : Window
  {
    public ReportJobValidOwner NewOwner;

    private Window parent;
    private int jobId;
    private string orgGuiDescValueString;

    public DialogChangeJobOwner(Window w, ReportJob j, Window owner)
    {
      InitializeComponent();

      parent = w;
      jobId = j.Id;
      if (j.Filter != null)
      {
        orgGuiDescValueString = j.Filter.ToValueStringOrgArea();
      }
      else
      {
        orgGuiDescValueString = "";
      }

      if (owner != null) this.Owner = owner;

      Init();
    }
    
    private void Init()
    {
      try
      {
        List<ReportJobValidOwner> owners = DbPort.ReportJobGetValidOwners(jobId, orgGuiDescValueString);
        
        lbNewOwner.ItemsSource = owners;
      }
      catch (StoredProcedureException ex)
      {
        MessageBoxImage iconType = MessageBoxImage.Error;
        // A failing stored procedure leaves the list without items, so no owner can be chosen; the
        // user only gets the mapped error text.
        string text = string.Format (Properties.ReportLanguage.ERROR_FETCHING_VALID_OWNERS_FMT, StoredProcedureReturnStatusText.MapToText(ex));
        MessageBox.Show(this, text, "", MessageBoxButton.OK, iconType);
      }
    }

    private void DoOkButton()
    {
      // Setting DialogResult on a window shown with ShowDialog closes it; the caller then reads
      // NewOwner.
      DialogResult = true;
    }

    private void lbNewOwner_SelectionChanged(object sender, RoutedEventArgs e)
    {
      if (lbNewOwner.SelectedItem != null)
      {
        NewOwner = lbNewOwner.SelectedItem as ReportJobValidOwner;
        btnOk.IsEnabled = true;
      }
    }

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
      parent.Opacity = GuiTools.DialogOpacityOn;
    }
  }  
}
