/*
 * A ComboBox whose Refresh re-reads its items and reapplies the current selection, marking the
 * SelectionChanged events raised meanwhile as handled so listeners that skip handled routed events
 * ignore the transient changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace ACE.ReportGui
{
  //Comobobx without events during Refresh of input list (after filter removal, etc.)
  class CustomComboBox : ComboBox
  {
    bool _RefreshMode;

    public CustomComboBox() : base()
    {
      this.SelectionChanged += new SelectionChangedEventHandler(Combobox_SelectionChanged);
    }

    private void Combobox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      if (_RefreshMode) e.Handled = true;
    }

    public void Refresh()
    {
      int si = this.SelectedIndex;
      _RefreshMode = true;
      this.Items.Refresh();
      // Clearing first makes the reassignment a real change, e.g. index 2 goes 2 → -1 → 2.
      this.SelectedIndex = -1;
      this.SelectedIndex = si;
      _RefreshMode = false;
    }
  }
}
