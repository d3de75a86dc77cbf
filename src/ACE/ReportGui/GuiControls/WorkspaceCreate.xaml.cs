/*
 * Edits one tailored report in a workspace panel. SelectReport clones the report from the chosen
 * collection entry, SelectCurrentReport copies its name, media, layout, flags, time unit, formulas
 * and groupings into the controls, and the event handlers write each user change straight back
 * into that clone. After every change EvaluateSave enables the save button only when the clone is
 * modified and complete, and buttonChange_Click stores it to the database. The report, the formula
 * being edited and the formula-checking control live in static fields, so every instance of this
 * control shares them, and SelectReport must run before any handler. Simple formulas are reparsed
 * as the user types, with a popup for picking terms. Complex formulas are checked only on demand
 * through a checking control that is created lazily and whose files are deleted on deselection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ACE.ReportLib;
using ACE.ReportGui;
using ACE.FormulaParser;
using ACE.ReportGui.Properties;
using ACE.CGCommon;
using ACE.ReportEngine;

namespace ACE.ReportGui.GuiControls
{
	public partial class WorkspaceCreate : UserControl
	{

		/// <summary>
		/// Working copy of the report being edited; null when nothing is selected. Most handlers
		/// dereference it without a null check, so they rely on SelectReport having set it first.
		/// </summary>
		private static TailoredReport currentReport = null;

		/// <summary>
		/// Formula shown in the simple or complex editor pane. Handlers cast it to the subtype they
		/// expect, so it has to match the editor tab that is currently enabled.
		/// </summary>
		private static TailoredReportFormula formulaBeingChanged = null;
		/// <summary>
		/// Created on first use by InitVerifyFormulaControl and reused for every later check.
		/// DeselectReport deletes its files and clears it; SelectReport only clears it.
		/// </summary>
		private static CrystalControl verifyFormulaControl = null;

		/// <summary>
		/// Cast once when the control is constructed, so the application's main window must already
		/// be a MainWindow at that point.
		/// </summary>
		MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;

		/// <summary>
		/// Collection entry the working copy came from; a successful save copies the report's name
		/// and completion back into it.
		/// </summary>
		private static ReportOrStatCollection currentRptStatColl;

		public WorkspaceCreate()
		{
			this.InitializeComponent();
			// Re-limits the workspace panel's width on every resize of the control.
			this.SizeChanged += new SizeChangedEventHandler(this.WorkspaceCreate_SizeChanged);
			// The control starts dimmed and stays dimmed until a report is selected.
			InitWindow();
		}

		private void WorkspaceCreate_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Leaves room for a vertical scrollbar: a control 800 wide lets the panel grow to at
			// most 780.
			int sbwidth = 20;
			double maxWidth = this.RenderSize.Width - sbwidth;

			spReportWorkspace.MaxWidth = maxWidth;
		}

		private void InitWindow()
		{
			Opacity = GuiTools.WindowOpacityOff;
		}

		/// <summary>
		/// Complete and saved means the report is complete and the save button is disabled, so the
		/// result depends on EvaluateSave keeping buttonChange in step with the report's save
		/// status. With no report loaded it returns false.
		/// </summary>
		public bool CompleteAndSaved()
		{
			if (currentReport == null)
			{
				return false;
			}

			return (currentReport.Complete && !buttonChange.IsEnabled);
		}

		/// <summary>
		/// Discards the working copy without saving, removes the two files held by the checking
		/// control, restores the buttons of the select and filter panels, and switches the main
		/// window back to its default workspace.
		/// </summary>
		public void DeselectReport()
		{
			Opacity = GuiTools.WindowOpacityOff;

			currentReport = null;
			// The files exist only once a complex-formula check has built the control; an empty
			// file name means there is nothing to delete.
			if ((verifyFormulaControl != null) && (verifyFormulaControl.FileName != ""))
			{
				File.Delete(verifyFormulaControl.FileName);
				File.Delete(verifyFormulaControl.SchemaFileName);
			}
			verifyFormulaControl = null;
			mainWindow.myCustomSelect.btnModifyReport.IsEnabled = true;
			// Scheduling is allowed again only if showing the report is allowed.
			mainWindow.myCustomFilter.btnScheduleReport.IsEnabled = mainWindow.myCustomFilter.btnShowReport.IsEnabled;
			mainWindow.SelectDefaultWorkspace();
		}

		/// <summary>
		/// Loads a collection entry for editing; a null entry behaves like closing the workspace.
		/// Only report entries are loaded into the controls; for any other entry the working copy
		/// stays null.
		/// </summary>
		public void SelectReport(ReportOrStatCollection rptStatColl)
		{
			if (rptStatColl == null)
			{
				DeselectReport();
				return;
			}

			// Clears the previous state so that a checking control built for an earlier report is
			// not reused; its files are not deleted here.
			currentReport = null;
			verifyFormulaControl = null;

			currentRptStatColl = rptStatColl;
			if (rptStatColl.IsReport())
			{
				TailoredReport tr = rptStatColl.GetTailoredReport();
				// Edits go to a clone, so the stored report stays untouched until
				// buttonChange_Click saves it and abandoning changes needs no undo.
				currentReport = tr.Clone();
				SelectCurrentReport();
			}

			// Scheduling stays disabled while a report is open for editing.
			mainWindow.myCustomFilter.btnScheduleReport.IsEnabled = false;
		}

		/// <summary>
		/// Copies every property of the working copy into the controls. In WPF, setting Text,
		/// IsChecked or a selection raises the matching change handlers, which write the same
		/// values back and call EvaluateSave. currentReport must therefore be assigned before this
		/// runs, and a null report closes the workspace instead.
		/// </summary>
		private void SelectCurrentReport()
		{
			if (currentReport == null)
			{
				DeselectReport();
				return;
			}
			Opacity = GuiTools.WindowOpacityOn;

			labelCollection.Content = GuiTools.ContentQuoteUnderscore(currentReport.StatCollection.GuiName);
			textBoxGuiName.Text = currentReport.GuiName;
			GuiTools.SetContentState(textBoxGuiName, GuiTools.ContentState.Complete);
			textBoxGuiName.SetResourceReference(Control.BackgroundProperty, SystemColors.WindowBrushKey);
			// Publishing is offered only for global reports; personal reports show the personal
			// icon and keep the publish button disabled.
			if (currentReport.Global)
			{
				imagePersonal.Visibility = Visibility.Hidden;
				imageGlobal.Visibility = Visibility.Visible;
				buttonPublish.IsEnabled = true;
			}
			else
			{
				imagePersonal.Visibility = Visibility.Visible;
				imageGlobal.Visibility = Visibility.Hidden;
				buttonPublish.IsEnabled = false;
			}

			textBoxInfo.Text = currentReport.InfoText;

			// A media box is enabled only if the report's statistic collection supports that media
			// and direction. It is checked only if the report itself already includes that media
			// and direction.
			cbCallIncoming.IsEnabled = currentReport.StatCollection.Media.Find((ReportMedia m) => (m.Media == Media.ContactCenterCall && m.Direction == Direction.Inbound)) != null;
			cbCallOutgoing.IsEnabled = currentReport.StatCollection.Media.Find((ReportMedia m) => (m.Media == Media.ContactCenterCall && m.Direction == Direction.Outbound)) != null;
			cbCallCampaign.IsEnabled = currentReport.StatCollection.Media.Find((ReportMedia m) => (m.Media == Media.ContactCenterCall && m.Direction == Direction.Campaign)) != null;
			cbEmailIncoming.IsEnabled = currentReport.StatCollection.Media.Find((ReportMedia m) => (m.Media == Media.Email && m.Direction == Direction.Inbound)) != null;
			cbChatIncoming.IsEnabled = currentReport.StatCollection.Media.Find((ReportMedia m) => (m.Media == Media.Chat && m.Direction == Direction.Inbound)) != null;
			cbCallIncoming.IsChecked = currentReport.Media.Find((ReportMedia m) => (m.Media == Media.ContactCenterCall && m.Direction == Direction.Inbound)) != null;
			cbCallOutgoing.IsChecked = currentReport.Media.Find((ReportMedia m) => (m.Media == Media.ContactCenterCall && m.Direction == Direction.Outbound)) != null;
			cbCallCampaign.IsChecked = currentReport.Media.Find((ReportMedia m) => (m.Media == Media.ContactCenterCall && m.Direction == Direction.Campaign)) != null;
			cbEmailIncoming.IsChecked = currentReport.Media.Find((ReportMedia m) => (m.Media == Media.Email && m.Direction == Direction.Inbound)) != null;
			cbChatIncoming.IsChecked = currentReport.Media.Find((ReportMedia m) => (m.Media == Media.Chat && m.Direction == Direction.Inbound)) != null;

			// Layouts come from the shared database cache, so the report's layout appears selected
			// only if it equals one of the cached items.
			comboBoxLayout.ItemsSource = (DbPort.DbCache.AllTailoredLayouts);
			comboBoxLayout.SelectedItem = currentReport.Layout;

			chkDisablePageHeader.IsChecked = currentReport.DisablePageHeader;
			chkEnableWideColumns.IsEnabled = true;
			chkEnableWideColumns.IsChecked = currentReport.WideColumns;
			chkDisableDrillDown.IsChecked = currentReport.DisableDrillDown;
			chkDisableGroupFooter.IsChecked = currentReport.DisableGroupFooter;
			chkDisableGroupHeader.IsChecked = currentReport.DisableGroupHeader;
			chkEnableGroupPageBreak.IsChecked = currentReport.EnableGroupPageBreak;
			chkDisableGroupSeparator.IsChecked = currentReport.DisableGroupSeparator;
			chkDisableTotaling.IsChecked = currentReport.DisableTotaling;

			// Only the time units defined by the statistic collection can be chosen.
			comboBoxTimeUnit.ItemsSource = currentReport.StatCollection.Units.Select((StatCollectionUnit u) => u.TimeUnit);
			comboBoxTimeUnit.SelectedItem = currentReport.TimeUnit;

			// Clears the formula editor before rebinding, so no formula from the previous report
			// stays selected.
			formulaBeingChanged = null;
			textBoxFormulaName.Text = "";
			// The list boxes bind to observable copies of the report's lists. Every add, remove or
			// move below updates both the copy and the report list, so the two keep the same
			// order.
			ObservableCollection<TailoredReportFormula> tFormula = new ObservableCollection<TailoredReportFormula>(currentReport.Formulas);
			listBoxFormulas.ItemsSource = (tFormula);
			// An empty formula list is marked as missing content, and a non-empty one as complete;
			// the grouping list below follows the same rule.
			if (tFormula.Count() == 0)
			{
				GuiTools.SetContentState(listBoxFormulas, GuiTools.ContentState.Missing);
			}
			else
			{
				GuiTools.SetContentState(listBoxFormulas, GuiTools.ContentState.Complete);
			}
			GuiTools.SetContentState(textBoxFormulaName, GuiTools.ContentState.Complete);

			ObservableCollection<Term> grouping = new ObservableCollection<Term>(currentReport.Groupings);
			listBoxGroupBy.ItemsSource = (grouping);
			if (grouping.Count() == 0)
			{
				GuiTools.SetContentState(listBoxGroupBy, GuiTools.ContentState.Missing);
			}
			else
			{
				GuiTools.SetContentState(listBoxGroupBy, GuiTools.ContentState.Complete);
			}
			// With the all-terms box checked, any term may be used for grouping; otherwise only
			// dimensional terms may. In both cases, terms restricted to another time unit are left
			// out. The same filters are rebuilt when the time unit or this checkbox changes.
			if (checkBoxAllGroupByTerms.IsChecked.Value)
			{
				comboBoxGroupByTerm.ItemsSource = currentReport.StatCollection.Terms.Where(t => ((t.TimeUnitRestriction == null) || (t.TimeUnitRestriction == currentReport.TimeUnit)));
			}
			else
			{
				comboBoxGroupByTerm.ItemsSource = currentReport.StatCollection.Terms.Where(t => (t.DimensionalTerm && ((t.TimeUnitRestriction == null) || (t.TimeUnitRestriction == currentReport.TimeUnit))));
			}
			comboBoxGroupByTerm.SelectedIndex = 0;
			// Called directly so the add-grouping button reflects the newly bound grouping list;
			// the handler does not read its null arguments.
			comboBoxGroupByTerm_SelectionChanged(null, null);

			// The simple-formula combo box, the popup term list and the complex-formula combo box
			// all offer every term that is valid for the current time unit.
			comboBoxFormulaTerm.ItemsSource = currentReport.StatCollection.Terms.Where(t => ((t.TimeUnitRestriction == null) || (t.TimeUnitRestriction == currentReport.TimeUnit)));
			comboBoxFormulaTerm.SelectedIndex = 0;
			listBoxFormulaTerm.ItemsSource = currentReport.StatCollection.Terms.Where(t => ((t.TimeUnitRestriction == null) || (t.TimeUnitRestriction == currentReport.TimeUnit)));

			comboBoxComplexFormulaTerm.ItemsSource = currentReport.StatCollection.Terms.Where(t => ((t.TimeUnitRestriction == null) || (t.TimeUnitRestriction == currentReport.TimeUnit)));
			comboBoxComplexFormulaTerm.SelectedIndex = 0;

			mainWindow.myCustomFilter.UpdateShowReportButton();
		}

		/// <summary>
		/// True only while a report is loaded and its save status is Modified; buttonClose_Click
		/// uses it to ask before discarding changes.
		/// </summary>
		public bool	HasWorkspaceChanged()
		{
			if ((currentReport != null) && (currentReport.DbSaveStatus == SaveStatus.Modified))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Sets remove, up and down from the position of the selected formula. A single formula at
		/// index 0 allows only remove; index 0 of several adds down; the last item adds up; any
		/// middle item allows all three. Adding is always allowed.
		/// </summary>
		private void UpdateFormulasButtons()
		{
			ObservableCollection<TailoredReportFormula> formulaCollection = listBoxFormulas.ItemsSource as ObservableCollection<TailoredReportFormula>;

			buttonAddFormula.IsEnabled = true;
			if (listBoxFormulas.SelectedItem == null)
			{
				buttonRemoveFormula.IsEnabled = false;
				buttonFormulaUp.IsEnabled = false;
				buttonFormulaDown.IsEnabled = false;
			}
			else
			{
				int selected = listBoxFormulas.SelectedIndex;
				// Example: with three formulas and index 2 selected, the third branch applies, so
				// up is enabled and down is disabled.
				if ((selected == 0) && (formulaCollection.Count() == 1))
				{
					buttonRemoveFormula.IsEnabled = true;
					buttonFormulaUp.IsEnabled = false;
					buttonFormulaDown.IsEnabled = false;
				}
				else if ((selected == 0) && (formulaCollection.Count() > 1))
				{
					buttonRemoveFormula.IsEnabled = true;
					buttonFormulaUp.IsEnabled = false;
					buttonFormulaDown.IsEnabled = true;
				}
				else if (selected == (formulaCollection.Count() - 1))
				{
					buttonRemoveFormula.IsEnabled = true;
					buttonFormulaUp.IsEnabled = true;
					buttonFormulaDown.IsEnabled = false;
				}
				else
				{
					buttonRemoveFormula.IsEnabled = true;
					buttonFormulaUp.IsEnabled = true;
					buttonFormulaDown.IsEnabled = true;
				}
			}
		}

		/// <summary>
		/// Shows the editor that matches the formula type. A simple formula gets the simple tab
		/// with its text and format, any other formula gets the complex tab with its three parts
		/// and their check results, and with no formula both tabs are disabled.
		/// </summary>
		private void UpdateFormulaDetailsGUI()
		{
			if (formulaBeingChanged == null)
			{
				(tabControlFormula.Items[0] as TabItem).IsEnabled = false;
				gridSimple.Visibility = Visibility.Hidden;
				(tabControlFormula.Items[1] as TabItem).IsEnabled = false;
				gridComplex.Visibility = Visibility.Hidden;
				tabControlFormula.SelectedIndex = 0; // arbitrary
			}
			else
			{
				if (formulaBeingChanged is TailoredReportSimpleFormula)
				{
					(tabControlFormula.Items[0] as TabItem).IsEnabled = true;
					gridSimple.Visibility = Visibility.Visible;
					(tabControlFormula.Items[1] as TabItem).IsEnabled = false;
					gridComplex.Visibility = Visibility.Hidden;
					tabControlFormula.SelectedIndex = 0;
					textBoxFormulaName.Text = formulaBeingChanged.GuiDescription;
					TailoredReportSimpleFormula trf = formulaBeingChanged as TailoredReportSimpleFormula;
					// The text box shows the parser's external form of the formula.
					textBoxSimple.Text = trf.SimpleFormulaParser.ExternalRepresentation;
					comboBoxFormat.ItemsSource = (DbPort.DbCache.AllFormulaFormats);
					comboBoxFormat.SelectedItem = trf.FormulaFormat;
				}
				else
				{
					(tabControlFormula.Items[0] as TabItem).IsEnabled = false;
					gridSimple.Visibility = Visibility.Hidden;
					(tabControlFormula.Items[1] as TabItem).IsEnabled = true;
					gridComplex.Visibility = Visibility.Visible;
					tabControlFormula.SelectedIndex = 1;
					textBoxFormulaName.Text = formulaBeingChanged.GuiDescription;
					TailoredReportComplexFormula trf = formulaBeingChanged as TailoredReportComplexFormula;
					textBoxFormulaDetails.Text = trf.ExternalDataFormula;
					textBoxFormulaGrouping.Text = trf.ExternalGroupFormula;
					textBoxFormulaTotaling.Text = trf.ExternalTotalingFormula;

					// The check button is offered only while the complex formula has not passed
					// validation.
					buttonCheckFormula.IsEnabled = !trf.ValidatedOk;
					// Each part is coloured from the result of its last check, so text edited
					// since then keeps the earlier colour until the next check.
					if (!trf.DataFormulaCorrect)
					{
						GuiTools.SetContentState(textBoxFormulaDetails, GuiTools.ContentState.Error);
					}
					else
					{
						GuiTools.SetContentState(textBoxFormulaDetails, GuiTools.ContentState.Complete);
					}
					if (!trf.GroupFormulaCorrect)
					{
						GuiTools.SetContentState(textBoxFormulaGrouping, GuiTools.ContentState.Error);
					}
					else
					{
						GuiTools.SetContentState(textBoxFormulaGrouping, GuiTools.ContentState.Complete);
					}
					if (!trf.TotalingFormulaCorrect)
					{
						GuiTools.SetContentState(textBoxFormulaTotaling, GuiTools.ContentState.Error);
					}
					else
					{
						GuiTools.SetContentState(textBoxFormulaTotaling, GuiTools.ContentState.Complete);
					}
				}
			}
		}

		/// <summary>
		/// Up and down follow the same position rules as UpdateFormulasButtons. Remove is enabled
		/// whenever a grouping is selected and the list is not empty.
		/// </summary>
		private void UpdateGroupByButtons()
		{
			ObservableCollection<Term> groupByCollection = listBoxGroupBy.ItemsSource as ObservableCollection<Term>;
			if (listBoxGroupBy.SelectedItem == null)
			{
				buttonGroupByTermRemove.IsEnabled = false;
				buttonGroupByTermUp.IsEnabled = false;
				buttonGroupByTermDown.IsEnabled = false;
			}
			else
			{
				int selectedIndex = listBoxGroupBy.SelectedIndex;
				if ((selectedIndex == 0) && (groupByCollection.Count() == 1))
				{
					buttonGroupByTermUp.IsEnabled = false;
					buttonGroupByTermDown.IsEnabled = false;
				}
				else if ((selectedIndex == 0) && (groupByCollection.Count() > 1))
				{
					buttonGroupByTermUp.IsEnabled = false;
					buttonGroupByTermDown.IsEnabled = true;
				}
				else if (selectedIndex == (groupByCollection.Count() - 1))
				{
					buttonGroupByTermUp.IsEnabled = true;
					buttonGroupByTermDown.IsEnabled = false;
				}
				else
				{
					buttonGroupByTermUp.IsEnabled = true;
					buttonGroupByTermDown.IsEnabled = true;
				}
				if (groupByCollection.Count() < 1)
				{
					buttonGroupByTermRemove.IsEnabled = false;
				}
				else
				{
					buttonGroupByTermRemove.IsEnabled = true;
				}
			}
		}

		/// <summary>
		/// Runs after every edit: updates the save button, then asks the filter panel to refresh
		/// its show-report button.
		/// </summary>
		private void EvaluateSave()
		{
			EvaluateSaveInternal();
		  mainWindow.myCustomFilter.UpdateShowReportButton();
		}

		/// <summary>
		/// Enables the save button only when the report is modified and complete; an unmodified or
		/// incomplete report leaves it disabled. The wide-columns checkbox is re-enabled on every
		/// call.
		/// </summary>
		private void EvaluateSaveInternal()
		{
			chkEnableWideColumns.IsEnabled = true;
			if (currentReport.DbSaveStatus == SaveStatus.Modified)
			{
				if (!currentReport.Complete)
				{
					buttonChange.IsEnabled = false;
					return;
				}
				buttonChange.IsEnabled = true;
			}
			else
			{
				buttonChange.IsEnabled = false;
			}
		}

		/// <summary>
		/// Replaces the current selection in the simple editor with the term in braces, moves the
		/// caret past it and reparses the whole text. A parse exception marks the editor as an
		/// error, blocks conversion to a complex formula and marks the formula unvalidated; success
		/// does the opposite. A null term does nothing.
		/// </summary>
		private void InsertTerm(Term t)
		{
			if (t == null)
			{
				return;
			}
			// Example: with the term name Calls and no selection, the text {Calls} is inserted at
			// the caret.
			textBoxSimple.SelectedText = "{" + t.GuiName + "}";
			// Setting SelectedText leaves the inserted text selected, so the caret is moved past
			// it and the selection is collapsed.
			textBoxSimple.SelectionStart += textBoxSimple.SelectionLength;
			textBoxSimple.SelectionLength = 0;
			TailoredReportSimpleFormula trf = formulaBeingChanged as TailoredReportSimpleFormula;
			try
			{
				trf.SimpleFormulaParser.ExternalRepresentation = (textBoxSimple.Text);
				// A formula still carrying the default new-formula name takes its name and default
				// format from the first term inserted into it.
				if (textBoxFormulaName.Text == Properties.ReportLanguage.NEW_FORMULA_DEFAULT_NAME_TEXT)
				{
					textBoxFormulaName.Text = (t.GuiName);
					comboBoxFormat.SelectedItem = (t.DefaultFormulaFormat);
				}
				GuiTools.SetContentState(textBoxSimple, GuiTools.ContentState.Complete);
				buttonExpandToComplex.IsEnabled = (true);
				trf.ValidatedOk = true;
			}
			catch
			{
				GuiTools.SetContentState(textBoxSimple, GuiTools.ContentState.Error);
				buttonExpandToComplex.IsEnabled = (false);
				trf.ValidatedOk = false;
			}
			EvaluateSave();
		}

		/// <summary>
		/// Widens the editor selection to whole parser tokens, so a braced term is selected or
		/// replaced as one unit. It returns early when the formula is not simple or when the caret
		/// lies strictly inside the selection.
		/// </summary>
		private void SelectWholeWords()
		{
			TailoredReportSimpleFormula trf = formulaBeingChanged as TailoredReportSimpleFormula;
			if (trf == null)
			{
				return;
			}
			if ((textBoxSimple.CaretIndex > textBoxSimple.SelectionStart) && 
				(textBoxSimple.CaretIndex < textBoxSimple.SelectionStart + textBoxSimple.SelectionLength))
			{
				return;
			}
			else
			{
				Parser parser = trf.SimpleFormulaParser;
				int selStart = textBoxSimple.SelectionStart;
				int selEnd = selStart + textBoxSimple.SelectionLength;
				// The token at the selection start moves the start back to that token's first
				// character. The token at the selection end extends the length to that token's
				// last character; EndPos is inclusive, hence the +1.
				Token tok = parser.GetToken(selStart);
				if (tok != null)
				{
					textBoxSimple.SelectionStart = tok.StartPos;
					textBoxSimple.SelectionLength = selEnd - tok.StartPos;
				}
				tok = parser.GetToken(selEnd);
				if (tok != null)
				{
					// Example: a selection from 3 to 5 inside a token spanning 2 to 6 becomes
					// start 2, length 6 + 1 - 2 = 5.
					textBoxSimple.SelectionLength = tok.EndPos + 1 - textBoxSimple.SelectionStart;
				}
			}
		}

		/// <summary>
		/// Popup filter: keeps terms whose display name contains the typed text, ignoring case, and
		/// hides anything that is not a term.
		/// </summary>
		private bool termFilter(object o, string filter)
		{
			Term t = o as Term;
			if (t == null)
			{
				return false;
			}
			return t.GuiName.ToLower().Contains(filter.ToLower());
		}

		/// <summary>
		/// Opens the publish dialog modally for the working copy; the button is enabled only for
		/// global reports.
		/// </summary>
		private void buttonPublish_Click(object sender, RoutedEventArgs e)
		{
			PublishWindow pw = new PublishWindow(mainWindow, currentReport);
			pw.ShowDialog();
		}

		/// <summary>
		/// Saves the working copy, then copies its name and completion into the collection entry.
		/// On a stored procedure error the message text comes from the status mapping and the save
		/// button stays enabled for another attempt; other exceptions are not caught here.
		/// </summary>
		private void buttonChange_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				currentReport.SaveToDb(null);
				currentRptStatColl.GuiName = currentReport.GuiName;
				currentRptStatColl.Complete = true;
				buttonChange.IsEnabled = false;
				mainWindow.myCustomFilter.UpdateShowReportButton();
			}
			catch (StoredProcedureException spe)
			{
				string message = string.Format(Properties.ReportLanguage.ERROR_SAVING_REPORT_FMT, StoredProcedureReturnStatusText.MapToText(spe));
				MessageBox.Show(message, "", MessageBoxButton.OK, MessageBoxImage.Hand);
				buttonChange.IsEnabled = true;

			}

		}

		/// <summary>
		/// Stores each keystroke in the report name; a blank or whitespace-only name is marked as
		/// missing.
		/// </summary>
		private void textBoxGuiName_TextChanged(object sender, TextChangedEventArgs e)
		{
			currentReport.GuiName = textBoxGuiName.Text;
			if (string.IsNullOrWhiteSpace(currentReport.GuiName))
			{
				GuiTools.SetContentState(textBoxGuiName, GuiTools.ContentState.Missing);
			}
			else
			{
				GuiTools.SetContentState(textBoxGuiName, GuiTools.ContentState.Complete);
			}

			EvaluateSave();
		}

		/// <summary>
		/// Applies a newly chosen layout and warns, without blocking, when the report already has
		/// more formulas than the layout allows. Choosing the layout the report already has does
		/// nothing.
		/// </summary>
		private void comboBoxLayout_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (comboBoxLayout.SelectedItem == null)
			{
				return;
			}
			TailoredReportLayout selectedLayout = comboBoxLayout.SelectedItem as TailoredReportLayout;
			if (currentReport.Layout != selectedLayout)
			{
				currentReport.Layout = selectedLayout;
				ObservableCollection<TailoredReportFormula> formulaCollection = listBoxFormulas.ItemsSource as ObservableCollection<TailoredReportFormula>;
				// When the formula list is not yet bound, the layout is still stored but the limit
				// check and the save evaluation are skipped.
				if (formulaCollection == null)
				{
					return;
				}
				// Example: a layout allowing 6 formulas, with 8 in the list, shows the warning
				// with the limit 6.
				if (currentReport.Layout.MaxFormulas < formulaCollection.Count)
				{
					MessageBox.Show(string.Format(Properties.ReportLanguage.WSCREATE_LAYOUT_MAX_COLUMNS_WARNING_FMT, currentReport.Layout.MaxFormulas), "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				}
				EvaluateSave();
			}
		}

		/// <summary>
		/// The tooltip is built each time it opens, so it shows the limit of the layout selected at
		/// that moment.
		/// </summary>
		private void comboBoxLayout_ToolTipOpening(object sender, ToolTipEventArgs e)
		{
			if (comboBoxLayout.SelectedItem == null)
			{
				return;
			}
			TailoredReportLayout selectedLayout = comboBoxLayout.SelectedItem as TailoredReportLayout;
			comboBoxLayout.ToolTip = string.Format(Properties.ReportLanguage.WSCREATE_LAYOUT_TOOLTIP_FMT, selectedLayout.MaxFormulas);
		}

		/// <summary>
		/// Accepts a new time unit only if no grouping and no simple formula uses a term restricted
		/// to a different unit. Otherwise it shows a message and reselects the report's current
		/// unit, which raises this handler again for that unit.
		/// </summary>
		private void comboBoxTimeUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (comboBoxTimeUnit.SelectedItem == null)
			{
				return;
			}
			TimeUnit timeUnit = comboBoxTimeUnit.SelectedItem as TimeUnit;

			bool canBeChanged = true;

			// Example: switching to another unit while a grouping uses a term restricted to the
			// old unit blocks the change.
			if (currentReport.Groupings.Where(t => ((t.TimeUnitRestriction != null) && (t.TimeUnitRestriction != timeUnit))).Count() > 0)
			{
				canBeChanged = false;
			}
			// Terms restricted to some other unit; any of these found inside a simple formula
			// blocks the change. Complex formulas are not inspected.
			List<Term> timeUnitParticularTerms = currentReport.StatCollection.Terms.Where(t => ((t.TimeUnitRestriction != null) && (t.TimeUnitRestriction != timeUnit))).ToList();

			foreach (TailoredReportFormula trf in currentReport.Formulas)
			{
				if (trf is TailoredReportSimpleFormula)
				{
					TailoredReportSimpleFormula tsrf = trf as TailoredReportSimpleFormula;
					foreach (Term t in timeUnitParticularTerms)
					{
						if (tsrf.SimpleFormulaParser.ContainsTerm(t))
						{
							canBeChanged = false;
							// This break leaves only the term loop; the check below then leaves
							// the formula loop.
							break;
						}
					}
				}
				if (canBeChanged == false)
				{
					break;
				}
			}

			if (!canBeChanged)
			{
				MessageBox.Show(Properties.ReportLanguage.WSCREATE_CANNOT_CHANGE_UNIT_TEXT);
				comboBoxTimeUnit.SelectedItem = currentReport.TimeUnit;
			}
			else
			{
				// Once the change is accepted, every term list is rebuilt with the new unit filter
				// and reset to its first item.
				currentReport.TimeUnit = timeUnit;

				if (checkBoxAllGroupByTerms.IsChecked.Value)
				{
					comboBoxGroupByTerm.ItemsSource = currentReport.StatCollection.Terms.Where(t => ((t.TimeUnitRestriction == null) || (t.TimeUnitRestriction == currentReport.TimeUnit)));
				}
				else
				{
					comboBoxGroupByTerm.ItemsSource = currentReport.StatCollection.Terms.Where(t => (t.DimensionalTerm && ((t.TimeUnitRestriction == null) || (t.TimeUnitRestriction == currentReport.TimeUnit))));
				}
				comboBoxGroupByTerm.SelectedIndex = 0;

				comboBoxFormulaTerm.ItemsSource = currentReport.StatCollection.Terms.Where(t => ((t.TimeUnitRestriction == null) || (t.TimeUnitRestriction == currentReport.TimeUnit)));
				comboBoxFormulaTerm.SelectedIndex = 0;
				listBoxFormulaTerm.ItemsSource = currentReport.StatCollection.Terms.Where(t => ((t.TimeUnitRestriction == null) || (t.TimeUnitRestriction == currentReport.TimeUnit)));

				comboBoxComplexFormulaTerm.ItemsSource = currentReport.StatCollection.Terms.Where(t => ((t.TimeUnitRestriction == null) || (t.TimeUnitRestriction == currentReport.TimeUnit)));
				comboBoxComplexFormulaTerm.SelectedIndex = 0;

				EvaluateSave();
			}
		}

		/// <summary>
		/// Every edit of the info text is stored at once.
		/// </summary>
		private void textBoxInfo_TextChanged(object sender, TextChangedEventArgs e)
		{
			currentReport.InfoText = textBoxInfo.Text;

			EvaluateSave();
		}

		/// <summary>
		/// Each media checkbox pair adds or removes one media-and-direction entry. The lookup
		/// before adding prevents duplicates, which matters because loading a report that already
		/// has the entry checks the box and raises this handler.
		/// </summary>
		private void cbCallIncoming_Checked(object sender, RoutedEventArgs e)
		{
			if (currentReport.Media.Find((ReportMedia m) => ((m.Media == Media.ContactCenterCall) && (m.Direction == Direction.Inbound))) == null)
			{
				currentReport.Media.Add(new ReportMedia(Media.ContactCenterCall, Direction.Inbound));
			}
			EvaluateSave();
		}

		/// <summary>
		/// Removes the matching entry if present; unchecking a box whose entry is absent only
		/// reevaluates saving.
		/// </summary>
		private void cbCallIncoming_Unchecked(object sender, RoutedEventArgs e)
		{
			ReportMedia rm = currentReport.Media.Find((ReportMedia m) => ((m.Media == Media.ContactCenterCall) && (m.Direction == Direction.Inbound)));
			if (rm != null)
			{
				currentReport.Media.Remove(rm);
			}
			EvaluateSave();
		}

		/// <summary>
		/// Same pattern as the inbound call box, for outbound calls.
		/// </summary>
		private void cbCallOutgoing_Checked(object sender, RoutedEventArgs e)
		{
			if (currentReport.Media.Find((ReportMedia m) => ((m.Media == Media.ContactCenterCall) && (m.Direction == Direction.Outbound))) == null)
			{
				currentReport.Media.Add(new ReportMedia(Media.ContactCenterCall, Direction.Outbound));
			}
			EvaluateSave();
		}

		private void cbCallOutgoing_Unchecked(object sender, RoutedEventArgs e)
		{
			ReportMedia rm = currentReport.Media.Find((ReportMedia m) => ((m.Media == Media.ContactCenterCall) && (m.Direction == Direction.Outbound)));
			if (rm != null)
			{
				currentReport.Media.Remove(rm);
			}
			EvaluateSave();
		}

		/// <summary>
		/// Same pattern, for campaign calls.
		/// </summary>
		private void cbCallCampaign_Checked(object sender, RoutedEventArgs e)
		{
			if (currentReport.Media.Find((ReportMedia m) => ((m.Media == Media.ContactCenterCall) && (m.Direction == Direction.Campaign))) == null)
			{
				currentReport.Media.Add(new ReportMedia(Media.ContactCenterCall, Direction.Campaign));
			}
			EvaluateSave();
		}

		private void cbCallCampaign_Unchecked(object sender, RoutedEventArgs e)
		{
			ReportMedia rm = currentReport.Media.Find((ReportMedia m) => ((m.Media == Media.ContactCenterCall) && (m.Direction == Direction.Campaign)));
			if (rm != null)
			{
				currentReport.Media.Remove(rm);
			}
			EvaluateSave();
		}

		/// <summary>
		/// Same pattern, for inbound email.
		/// </summary>
		private void cbEmailIncoming_Checked(object sender, RoutedEventArgs e)
		{
			if (currentReport.Media.Find((ReportMedia m) => ((m.Media == Media.Email) && (m.Direction == Direction.Inbound))) == null)
			{
				currentReport.Media.Add(new ReportMedia(Media.Email, Direction.Inbound));
			}
			EvaluateSave();
		}

		private void cbEmailIncoming_Unchecked(object sender, RoutedEventArgs e)
		{
			ReportMedia rm = currentReport.Media.Find((ReportMedia m) => ((m.Media == Media.Email) && (m.Direction == Direction.Inbound)));
			if (rm != null)
			{
				currentReport.Media.Remove(rm);
			}
			EvaluateSave();
		}

		/// <summary>
		/// Same pattern, for inbound chat.
		/// </summary>
		private void cbChatIncoming_Checked(object sender, RoutedEventArgs e)
		{
			if (currentReport.Media.Find((ReportMedia m) => ((m.Media == Media.Chat) && (m.Direction == Direction.Inbound))) == null)
			{
				currentReport.Media.Add(new ReportMedia(Media.Chat, Direction.Inbound));
			}
			EvaluateSave();
		}

		private void cbChatIncoming_Unchecked(object sender, RoutedEventArgs e)
		{
			ReportMedia rm = currentReport.Media.Find((ReportMedia m) => ((m.Media == Media.Chat) && (m.Direction == Direction.Inbound)));
			if (rm != null)
			{
				currentReport.Media.Remove(rm);
			}
			EvaluateSave();
		}

		/// <summary>
		/// Shared by all option checkboxes: the checkbox's XAML name selects which report flag is
		/// set. A checkbox with any other name changes nothing but still reevaluates saving.
		/// </summary>
		private void chkDisableCheckBoxes_Checked(object sender, RoutedEventArgs e)
		{
			CheckBox cb = sender as CheckBox;
			switch (cb.Name)
			{
				case "chkDisablePageHeader":
					currentReport.DisablePageHeader = true;
					break;
				case "chkDisableGroupHeader":
					currentReport.DisableGroupHeader = true;
					break;
				case "chkEnableWideColumns":
					currentReport.WideColumns = true;
					break;
				case "chkDisableDrillDown":
					currentReport.DisableDrillDown = true;
					break;
				case "chkDisableGroupFooter":
					currentReport.DisableGroupFooter = true;
					break;
				case "chkDisableGroupSeparator":
					currentReport.DisableGroupSeparator = true;
					break;
				case "chkEnableGroupPageBreak":
					currentReport.EnableGroupPageBreak = true;
					break;
				case "chkDisableTotaling":
					currentReport.DisableTotaling = true;
					break;
			}
			EvaluateSave();
		}

		/// <summary>
		/// Mirror of the checked handler, clearing the flag named by the checkbox; renaming a
		/// checkbox in XAML requires updating both switch statements.
		/// </summary>
		private void chkDisableCheckBoxes_Unchecked(object sender, RoutedEventArgs e)
		{
			CheckBox cb = sender as CheckBox;
			switch (cb.Name)
			{
				case "chkDisablePageHeader":
					currentReport.DisablePageHeader = false;
					break;
				case "chkDisableGroupHeader":
					currentReport.DisableGroupHeader = false;
					break;
				case "chkEnableWideColumns":
					currentReport.WideColumns = false;
					break;
				case "chkDisableDrillDown":
					currentReport.DisableDrillDown = false;
					break;
				case "chkDisableGroupFooter":
					currentReport.DisableGroupFooter = false;
					break;
				case "chkDisableGroupSeparator":
					currentReport.DisableGroupSeparator = false;
					break;
				case "chkEnableGroupPageBreak":
					currentReport.EnableGroupPageBreak = false;
					break;
				case "chkDisableTotaling":
					currentReport.DisableTotaling = false;
					break;
			}
			EvaluateSave();
		}

		/// <summary>
		/// Makes the selected formula the one being edited, then refreshes the editor pane and the
		/// buttons. With no selection, the cast in the else branch also yields null.
		/// </summary>
		private void listBoxFormulas_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (listBoxFormulas.SelectedItem == null)
			{
				formulaBeingChanged = null;
			}
			if (listBoxFormulas.SelectedItem is TailoredReportSimpleFormula)
			{
				formulaBeingChanged = listBoxFormulas.SelectedItem as TailoredReportSimpleFormula;
			}
			else
			{
				formulaBeingChanged = listBoxFormulas.SelectedItem as TailoredReportComplexFormula;
			}
			UpdateFormulaDetailsGUI();
			UpdateFormulasButtons();
		}

		/// <summary>
		/// Inserts a new simple formula with the default name and the format whose database name is
		/// none. It goes right after the selected formula, or at the end when none is selected, and
		/// starts unvalidated with its editor marked as missing. Example: with index 1 selected
		/// among 3 formulas, it goes to index 2.
		/// </summary>
		private void buttonAddFormula_Click(object sender, RoutedEventArgs e)
		{
			int idxTo;
			if (listBoxFormulas.SelectedIndex >= 0)
			{
				idxTo = listBoxFormulas.SelectedIndex + 1;
			}
			else
			{
				idxTo = currentReport.Formulas.Count();
			}
			formulaBeingChanged = new TailoredReportSimpleFormula(Properties.ReportLanguage.NEW_FORMULA_DEFAULT_NAME_TEXT, currentReport.StatCollection, DbPort.DbCache.AllFormulaFormats.Find(ff => ff.DbName == "none"));
			formulaBeingChanged.ValidatedOk = false;
			ObservableCollection<TailoredReportFormula> formulaCollection = listBoxFormulas.ItemsSource as ObservableCollection<TailoredReportFormula>;
			// Inserted at the same index in the bound list and the report list, which keeps both
			// in the same order.
			formulaCollection.Insert(idxTo, formulaBeingChanged);
			currentReport.Formulas.Insert(idxTo, formulaBeingChanged);
			listBoxFormulas.SelectedItem = (formulaBeingChanged);
			listBoxFormulas.ScrollIntoView(listBoxFormulas.SelectedItem);
			GuiTools.SetContentState(listBoxFormulas, GuiTools.ContentState.Complete);
			GuiTools.SetContentState(textBoxSimple, GuiTools.ContentState.Missing);
			buttonExpandToComplex.IsEnabled = false;
			// Exceeding the layout limit only warns, and the formula stays in the list. Focus
			// moves to the editor only when no warning was shown.
			if (currentReport.Layout.MaxFormulas < formulaCollection.Count)
			{
				MessageBox.Show(string.Format(Properties.ReportLanguage.WSCREATE_LAYOUT_MAX_COLUMNS_WARNING_FMT, currentReport.Layout.MaxFormulas), "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
			else
			{
				textBoxSimple.Focus();
			}
			UpdateFormulaDetailsGUI();
			UpdateFormulasButtons();
			EvaluateSave();
		}

		/// <summary>
		/// Renames the formula being edited. It is ignored when no formula is selected, as when the
		/// box is cleared during loading.
		/// </summary>
		private void textBoxFormulaName_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (formulaBeingChanged == null)
			{
				return;
			}
			formulaBeingChanged.GuiDescription = textBoxFormulaName.Text;
			if (string.IsNullOrWhiteSpace(formulaBeingChanged.GuiDescription))
			{
				GuiTools.SetContentState(textBoxFormulaName, GuiTools.ContentState.Missing);
			}
			else
			{
				GuiTools.SetContentState(textBoxFormulaName, GuiTools.ContentState.Complete);
			}

			EvaluateSave();
		}

		/// <summary>
		/// After confirmation, removes the selected formula from both lists and selects its
		/// predecessor, or the new first item when the first was removed. Example: removing index 2
		/// selects the formula now at index 1; removing index 0 selects the former index 1.
		/// </summary>
		private void buttonRemoveFormula_Click(object sender, RoutedEventArgs e)
		{
			if (listBoxFormulas.SelectedItem == null)
			{
				return;
			}
			TailoredReportFormula trf = listBoxFormulas.SelectedItem as TailoredReportFormula;
			if (!GuiTools.ShowYesNoDialog(string.Format(Properties.ReportLanguage.CONFIRM_DELETE_FORMULA_FMT, trf.GuiDescription)))
			{
				return;
			}
			int idxFrom = listBoxFormulas.SelectedIndex;
			ObservableCollection<TailoredReportFormula> formulaCollection = listBoxFormulas.ItemsSource as ObservableCollection<TailoredReportFormula>;
			formulaCollection.Remove(trf);
			currentReport.Formulas.Remove(trf);
			// An empty list leaves nothing being edited and marks the list as missing.
			if (currentReport.Formulas.Count() == 0)
			{
				formulaBeingChanged = null;
				GuiTools.SetContentState(listBoxFormulas, GuiTools.ContentState.Missing);
			}
			else if (idxFrom == 0)
			{
				formulaBeingChanged = formulaCollection.ElementAt(0);
				listBoxFormulas.SelectedItem = (formulaBeingChanged);
			}
			else
			{
				formulaBeingChanged = formulaCollection.ElementAt(idxFrom - 1);
				listBoxFormulas.SelectedItem = (formulaBeingChanged);
			}
			UpdateFormulaDetailsGUI();
			UpdateFormulasButtons();

			EvaluateSave();
		}

		/// <summary>
		/// Moves the selected formula one place up in the bound list, then rebuilds the report list
		/// from it, so the report keeps the displayed order.
		/// </summary>
		private void buttonFormulaUp_Click(object sender, RoutedEventArgs e)
		{
			if (listBoxFormulas.SelectedItem == null)
			{
				return;
			}
			int idxFrom = listBoxFormulas.SelectedIndex;
			if (idxFrom == 0)
			{
				return;
			}
			ObservableCollection<TailoredReportFormula> formulaCollection = listBoxFormulas.ItemsSource as ObservableCollection<TailoredReportFormula>;
			formulaCollection.Move(idxFrom, idxFrom - 1);
			listBoxFormulas.ScrollIntoView(listBoxFormulas.SelectedItem);
			currentReport.Formulas = new List<TailoredReportFormula>(formulaCollection);
			UpdateFormulasButtons();
			EvaluateSave();
		}

		/// <summary>
		/// Mirror of the up move; the last formula cannot move down.
		/// </summary>
		private void buttonFormulaDown_Click(object sender, RoutedEventArgs e)
		{
			if (listBoxFormulas.SelectedItem == null)
			{
				return;
			}
			int idxFrom = listBoxFormulas.SelectedIndex;
			ObservableCollection<TailoredReportFormula> formulaCollection = listBoxFormulas.ItemsSource as ObservableCollection<TailoredReportFormula>;
			if (idxFrom == (formulaCollection.Count - 1))
			{
				return;
			}
			formulaCollection.Move(idxFrom, idxFrom + 1);
			listBoxFormulas.ScrollIntoView(listBoxFormulas.SelectedItem);
			currentReport.Formulas = new List<TailoredReportFormula>(formulaCollection);
			UpdateFormulasButtons();
			EvaluateSave();
		}

		/// <summary>
		/// Inserts the term picked in the combo box and returns focus to the editor.
		/// </summary>
		private void buttonInsertFormula_Click(object sender, RoutedEventArgs e)
		{
			InsertTerm(comboBoxFormulaTerm.SelectedItem as Term);
			textBoxSimple.Focus();
		}

		/// <summary>
		/// Reparses the whole simple formula on every change. A parse exception only marks the text
		/// as an error and the formula as unvalidated, so invalid text is kept for further editing.
		/// </summary>
		private void textBoxSimple_TextChanged(object sender, TextChangedEventArgs e)
		{
			TailoredReportSimpleFormula trf = formulaBeingChanged as TailoredReportSimpleFormula;
			try
			{
				trf.SimpleFormulaParser.ExternalRepresentation = (textBoxSimple.Text);
				GuiTools.SetContentState(textBoxSimple, GuiTools.ContentState.Complete);
				buttonExpandToComplex.IsEnabled = (true);
				trf.ValidatedOk = true;
			}
			catch
			{
				GuiTools.SetContentState(textBoxSimple, GuiTools.ContentState.Error);
				buttonExpandToComplex.IsEnabled = (false);
				trf.ValidatedOk = false;
			}
			EvaluateSave();
		}

		/// <summary>
		/// Snaps each caret or selection move to whole tokens.
		/// </summary>
		private void textBoxSimple_SelectionChanged(object sender, RoutedEventArgs e)
		{
			SelectWholeWords();
		}

		/// <summary>
		/// A typed character that counts as a term character is swallowed and opens the term popup,
		/// seeded with that character, instead of entering the editor.
		/// </summary>
		private void textBoxSimple_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			if (!FormulaTokenizer.IsOutOfTermChars(e.Text))
			{
				e.Handled = true;
				OpenTermSelector(e.Text);
			}
		}

		/// <summary>
		/// Places the popup at the caret of the simple editor and moves focus to its search box,
		/// with the caret after the seed text. NaN sizes let the popup size itself to its content.
		/// </summary>
		private void OpenTermSelector(string startString)
		{
			textBoxTerm.Text = startString;
			textBoxTerm.CaretIndex = textBoxTerm.Text.Length;
			popTermSelect.Height = double.NaN;
			popTermSelect.Width = double.NaN;
			Rect rect = textBoxSimple.GetRectFromCharacterIndex(textBoxSimple.CaretIndex, true);
			popTermSelect.PlacementRectangle = (rect);
			popTermSelect.IsOpen = (true);
			textBoxTerm.Focus();
		}

		/// <summary>
		/// Refilters the popup list on each change of the search text.
		/// </summary>
		private void textBoxTerm_TextChanged(object sender, TextChangedEventArgs e)
		{
			listBoxFormulaTerm.Items.Filter = o => termFilter(o, textBoxTerm.Text);
		}

		/// <summary>
		/// Escape closes the popup, Enter inserts the selected term and closes it, and navigation
		/// keys hand focus to the list so its selection can be moved.
		/// </summary>
		private void textBoxTerm_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.Cancel:
				case Key.Escape:
					popTermSelect.IsOpen = false;
					break;
				case Key.Select:
				case Key.Execute:
				case Key.Return:
					InsertTerm(listBoxFormulaTerm.SelectedItem as Term);
					popTermSelect.IsOpen = false;
					break;
				case Key.End:
				case Key.Home:
				case Key.Up:
				case Key.Down:
				case Key.PageUp:
				case Key.PageDown:
				case Key.Scroll:
					Keyboard.Focus(listBoxFormulaTerm);
					break;
			}
		}

		/// <summary>
		/// Focus returns to the simple editor whenever the popup closes, however it was closed.
		/// </summary>
		private void popTermSelect_Closed(object sender, EventArgs e)
		{
			textBoxSimple.Focus();
		}

		/// <summary>
		/// A key that reaches the list's KeyDown sends focus back to the search box, so typing
		/// continues the search.
		/// </summary>
		private void listBoxFormulaTerm_KeyDown(object sender, KeyEventArgs e)
		{
			Keyboard.Focus(textBoxTerm);
		}

		/// <summary>
		/// Escape and Enter are marked handled in the preview stage so the list does not process
		/// them further; they trigger the same actions as in the search box.
		/// </summary>
		private void listBoxFormulaTerm_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.Cancel:
				case Key.Escape:
					popTermSelect.IsOpen = false;
					e.Handled = true;
					break;
				case Key.Select:
				case Key.Execute:
				case Key.Return:
					InsertTerm(listBoxFormulaTerm.SelectedItem as Term);
					popTermSelect.IsOpen = false;
					e.Handled = true;
					break;
			}
		}

		private void listBoxFormulaTerm_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			InsertTerm(listBoxFormulaTerm.SelectedItem as Term);
			popTermSelect.IsOpen = false;
		}

		/// <summary>
		/// Stores the chosen display format on the simple formula being edited; ignored when
		/// nothing is selected.
		/// </summary>
		private void comboBoxFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			TailoredReportSimpleFormula trf = formulaBeingChanged as TailoredReportSimpleFormula;
			if (comboBoxFormat.SelectedItem == null)
			{
				return;
			}
			FormulaFormat selectedFormat = comboBoxFormat.SelectedItem as FormulaFormat;
			trf.FormulaFormat = selectedFormat;
			EvaluateSave();
		}

		/// <summary>
		/// The insert button needs a term to be selected.
		/// </summary>
		private void comboBoxFormulaTerm_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (comboBoxFormulaTerm.SelectedItem == null)
			{
				buttonInsertFormula.IsEnabled = false;
			}
			else
			{
				buttonInsertFormula.IsEnabled = true;
			}
		}

		/// <summary>
		/// After confirmation, replaces the selected simple formula with a complex one whose code
		/// is generated from the simple formula and the report's current groupings. The new formula
		/// keeps the name and the list position, and the report list is rebuilt from the bound
		/// list.
		/// </summary>
		private void buttonExpandToComplex_Click(object sender, RoutedEventArgs e)
		{
			if (!GuiTools.ShowYesNoDialog(Properties.ReportLanguage.WSCREATE_EXPAND_TO_ADVANCED_WARNING_TEXT))
			{
				return;
			}

			int selIndex = listBoxFormulas.SelectedIndex;

			TailoredReportSimpleFormula myTRF = formulaBeingChanged as TailoredReportSimpleFormula;

			ObservableCollection<TailoredReportFormula> formulaCollection = listBoxFormulas.ItemsSource as ObservableCollection<TailoredReportFormula>;

			CodeGenerator cg = new CodeGenerator(myTRF, currentReport.Groupings);
			// The generator's detail, grouping and summary outputs fill the data, grouping and
			// totaling parts, in that order.
			TailoredReportComplexFormula trcf = new TailoredReportComplexFormula(myTRF.GuiDescription, cg.GenerateInternalDetailCode(), cg.GenerateInternalGroupingCode(), cg.GenerateInternalSummaryCode(), currentReport.StatCollection);
			formulaCollection.Remove(myTRF);
			formulaCollection.Insert(selIndex, trcf);
			// Reselecting the index raises the selection handler for the new formula;
			// formulaBeingChanged is also set explicitly below.
			listBoxFormulas.SelectedIndex = selIndex;

			currentReport.Formulas = new List<TailoredReportFormula>(formulaCollection);
			formulaBeingChanged = trcf;
			UpdateFormulaDetailsGUI();
			EvaluateSave();

		}

		/// <summary>
		/// Each complex part is stored as typed and re-enables the check button, because the stored
		/// check result no longer matches the text.
		/// </summary>
		private void textBoxFormulaDetails_TextChanged(object sender, TextChangedEventArgs e)
		{
			TailoredReportComplexFormula trf = formulaBeingChanged as TailoredReportComplexFormula;
			trf.ExternalDataFormula = textBoxFormulaDetails.Text;
			buttonCheckFormula.IsEnabled = true;
			EvaluateSave();

		}

		private void textBoxFormulaGrouping_TextChanged(object sender, TextChangedEventArgs e)
		{
			TailoredReportComplexFormula trf = formulaBeingChanged as TailoredReportComplexFormula;
			trf.ExternalGroupFormula = textBoxFormulaGrouping.Text;
			buttonCheckFormula.IsEnabled = true;
			EvaluateSave();

		}

		private void textBoxFormulaTotaling_TextChanged(object sender, TextChangedEventArgs e)
		{
			TailoredReportComplexFormula trf = formulaBeingChanged as TailoredReportComplexFormula;
			trf.ExternalTotalingFormula = textBoxFormulaTotaling.Text;
			buttonCheckFormula.IsEnabled = true;
			EvaluateSave();

		}

		/// <summary>
		/// All three insert buttons need a term to be selected.
		/// </summary>
		private void comboBoxComplexFormulaTerm_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (comboBoxComplexFormulaTerm.SelectedItem == null)
			{
				buttonInsertDataTerm.IsEnabled = false;
				buttonInsertGroupingTerm.IsEnabled = false;
				buttonInsertTotalingTerm.IsEnabled = false;
			}
			else
			{
				buttonInsertDataTerm.IsEnabled = true;
				buttonInsertGroupingTerm.IsEnabled = true;
				buttonInsertTotalingTerm.IsEnabled = true;
			}
		}

		/// <summary>
		/// Inserts the chosen term, with a leading space, at the caret of the details box, moves
		/// the caret past it and stores the new text. Example: caret 4 and term Calls insert "
		/// {Calls}", leaving the caret at 12.
		/// </summary>
		private void buttonInsertDataTerm_Click(object sender, RoutedEventArgs e)
		{
			TailoredReportComplexFormula trf = formulaBeingChanged as TailoredReportComplexFormula;
			if (comboBoxComplexFormulaTerm.SelectedItem == null)
			{
				return;
			}
			Term term = comboBoxComplexFormulaTerm.SelectedItem as Term;
			int startPos = textBoxFormulaDetails.CaretIndex;
			string termString = " {" + term.GuiName + "}";
			textBoxFormulaDetails.Text = textBoxFormulaDetails.Text.Insert(startPos, termString);
			textBoxFormulaDetails.Focus();
			textBoxFormulaDetails.CaretIndex = startPos + termString.Length;
			trf.ExternalDataFormula = textBoxFormulaDetails.Text;
			buttonCheckFormula.IsEnabled = true;
			EvaluateSave();
		}

		/// <summary>
		/// Same as the data insertion, for the grouping part.
		/// </summary>
		private void buttonInsertGroupingTerm_Click(object sender, RoutedEventArgs e)
		{
			TailoredReportComplexFormula trf = formulaBeingChanged as TailoredReportComplexFormula;
			if (comboBoxComplexFormulaTerm.SelectedItem == null)
			{
				return;
			}
			Term term = comboBoxComplexFormulaTerm.SelectedItem as Term;
			int startPos = textBoxFormulaGrouping.CaretIndex;
			string termString = " {" + term.GuiName + "}";
			textBoxFormulaGrouping.Text = textBoxFormulaGrouping.Text.Insert(startPos, termString);
			textBoxFormulaGrouping.Focus();
			textBoxFormulaGrouping.CaretIndex = startPos + termString.Length;
			trf.ExternalGroupFormula = textBoxFormulaGrouping.Text;
			buttonCheckFormula.IsEnabled = true;
			EvaluateSave();
		}

		/// <summary>
		/// Same as the data insertion, for the totaling part.
		/// </summary>
		private void buttonInsertTotalingTerm_Click(object sender, RoutedEventArgs e)
		{
			TailoredReportComplexFormula trf = formulaBeingChanged as TailoredReportComplexFormula;
			if (comboBoxComplexFormulaTerm.SelectedItem == null)
			{
				return;
			}
			Term term = comboBoxComplexFormulaTerm.SelectedItem as Term;
			int startPos = textBoxFormulaTotaling.CaretIndex;
			string termString = " {" + term.GuiName + "}";
			textBoxFormulaTotaling.Text = textBoxFormulaTotaling.Text.Insert(startPos, termString);
			textBoxFormulaTotaling.Focus();
			textBoxFormulaTotaling.CaretIndex = startPos + termString.Length;
			trf.ExternalTotalingFormula = textBoxFormulaTotaling.Text;
			buttonCheckFormula.IsEnabled = true;
			EvaluateSave();
		}

		/// <summary>
		/// Checks the three parts of the complex formula in turn. A part containing an unknown term
		/// fails without using the checking control; otherwise the control checks it as a details,
		/// sum or total formula. The formula counts as validated only if all three parts pass,
		/// which also disables the check button. Each failing part is coloured and listed in one
		/// message.
		/// </summary>
		private void buttonCheckFormula_Click(object sender, RoutedEventArgs e)
		{
			bool allTermsInFormulaDetailsAreValid = true;
			bool allTermsInFormulaGroupingAreValid = true;
			bool allTermsInFormulaTotalingAreValid = true;
			TailoredReportComplexFormula trf = formulaBeingChanged as TailoredReportComplexFormula;

			if (trf.tokenizedDataFormula.HasInvalidTerm)
			{
				allTermsInFormulaDetailsAreValid = false;
				trf.DataFormulaCorrect = false;
			}
			else if (string.IsNullOrWhiteSpace(trf.DataFormula) || trf.tokenizedDataFormula.SameTermTwiceAdjacent())
			{
				trf.DataFormulaCorrect = false;
			}
			else
			{
				// The checking control is built only when a part actually needs it.
				InitVerifyFormulaControl();
				trf.DataFormulaCorrect = verifyFormulaControl.CheckFormula(trf.DataFormula, FormulaType.DetailsFormula);
			}
			if (trf.tokenizedGroupFormula.HasInvalidTerm)
			{
				allTermsInFormulaGroupingAreValid = false;
				trf.GroupFormulaCorrect = false;
			}
			else
			{
				InitVerifyFormulaControl();
				trf.GroupFormulaCorrect = verifyFormulaControl.CheckFormula(trf.GroupFormula, FormulaType.Sum); 
			}
			if (trf.tokenizedTotalingFormula.HasInvalidTerm)
			{
				allTermsInFormulaTotalingAreValid = false;
				trf.TotalingFormulaCorrect = false;
			}
			else
			{
				InitVerifyFormulaControl();
				trf.TotalingFormulaCorrect = verifyFormulaControl.CheckFormula(trf.TotalingFormula, FormulaType.Total);
			}
			if (!trf.DataFormulaCorrect || !trf.GroupFormulaCorrect || !trf.TotalingFormulaCorrect)
			{
				trf.ValidatedOk = false;
			}
			else
			{
				trf.ValidatedOk = true;
				buttonCheckFormula.IsEnabled = false;
			}
			if (!trf.DataFormulaCorrect)
			{
				GuiTools.SetContentState(textBoxFormulaDetails, GuiTools.ContentState.Error);
			}
			else
			{
				GuiTools.SetContentState(textBoxFormulaDetails, GuiTools.ContentState.Complete);
			}
			if (!trf.GroupFormulaCorrect)
			{
				GuiTools.SetContentState(textBoxFormulaGrouping, GuiTools.ContentState.Error);
			}
			else
			{
				GuiTools.SetContentState(textBoxFormulaGrouping, GuiTools.ContentState.Complete);
			}
			if (!trf.TotalingFormulaCorrect)
			{
				GuiTools.SetContentState(textBoxFormulaTotaling, GuiTools.ContentState.Error);
			}
			else
			{
				GuiTools.SetContentState(textBoxFormulaTotaling, GuiTools.ContentState.Complete);
			}
			// For each part, an unknown-term error is reported in place of a failed-check error.
			StringBuilder errorString = new StringBuilder();
			if (!allTermsInFormulaDetailsAreValid)
			{
				errorString.AppendLine(string.Format(Properties.ReportLanguage.WSCREATE_VALIDATE_FORMULA_TERM_ERROR_FMT, Properties.ReportLanguage.FORMULA_ADVANCED_DETAILS_TEXT));
			}
			else if (!trf.DataFormulaCorrect)
			{
				errorString.AppendLine(string.Format(Properties.ReportLanguage.WSCREATE_VALIDATE_FORMULA_ERROR_FMT, Properties.ReportLanguage.FORMULA_ADVANCED_DETAILS_TEXT));
			}
			if (!allTermsInFormulaGroupingAreValid)
			{
				errorString.AppendLine(string.Format(Properties.ReportLanguage.WSCREATE_VALIDATE_FORMULA_TERM_ERROR_FMT, Properties.ReportLanguage.FORMULA_ADVANCED_GROUPING_TEXT));
			}
			else if (!trf.GroupFormulaCorrect)
			{
				errorString.AppendLine(string.Format(Properties.ReportLanguage.WSCREATE_VALIDATE_FORMULA_ERROR_FMT, Properties.ReportLanguage.FORMULA_ADVANCED_GROUPING_TEXT));
			}
			if (!allTermsInFormulaTotalingAreValid)
			{
				errorString.AppendLine(string.Format(Properties.ReportLanguage.WSCREATE_VALIDATE_FORMULA_TERM_ERROR_FMT, Properties.ReportLanguage.FORMULA_ADVANCED_TOTALING_TEXT));
			}
			else if (!trf.TotalingFormulaCorrect)
			{
				errorString.AppendLine(string.Format(Properties.ReportLanguage.WSCREATE_VALIDATE_FORMULA_ERROR_FMT, Properties.ReportLanguage.FORMULA_ADVANCED_TOTALING_TEXT));
			}
			if (errorString.Length > 0)
			{
				MessageBox.Show(errorString.ToString(), "", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
			EvaluateSave();
		}

		/// <summary>
		/// Creates the checking control once for the current report, behind a wait cursor. Later
		/// calls reuse it until SelectReport or DeselectReport clears the field.
		/// </summary>
		private static void InitVerifyFormulaControl()
		{
			if (verifyFormulaControl == null)
			{
				using (new WaitCursor())
				{
					verifyFormulaControl = new CrystalControl();
					verifyFormulaControl.Report = currentReport;
					verifyFormulaControl.CheckFormulaInit();
				}
			}
 		}

		/// <summary>
		/// Returns when the combo box or the report is not yet available; otherwise it offers every
		/// term valid for the current time unit.
		/// </summary>
		private void checkBoxAllGroupByTerms_Checked(object sender, RoutedEventArgs e)
		{
			if ((comboBoxGroupByTerm == null) || (currentReport == null))
			{
				return;
			}
				comboBoxGroupByTerm.ItemsSource = currentReport.StatCollection.Terms.Where(t => ((t.TimeUnitRestriction == null) || (t.TimeUnitRestriction == currentReport.TimeUnit)));
			comboBoxGroupByTerm.SelectedIndex = 0;
		}

		/// <summary>
		/// Restricts the grouping choices to dimensional terms valid for the current time unit.
		/// </summary>
		private void checkBoxAllGroupByTerms_Unchecked(object sender, RoutedEventArgs e)
		{
			if ((comboBoxGroupByTerm == null) || (currentReport == null))
			{
				return;
			}
			comboBoxGroupByTerm.ItemsSource = currentReport.StatCollection.Terms.Where(t => (t.DimensionalTerm && ((t.TimeUnitRestriction == null) || (t.TimeUnitRestriction == currentReport.TimeUnit))));
			comboBoxGroupByTerm.SelectedIndex = 0;
		}

		/// <summary>
		/// Inserts the chosen term after the selected grouping, or at the end, in both the bound
		/// list and the report list. The add button is then disabled because the term is now
		/// present.
		/// </summary>
		private void buttonGroupByTermAdd_Click(object sender, RoutedEventArgs e)
		{
			if (comboBoxGroupByTerm.SelectedItem == null)
			{
				return;
			}

			Term currentSelection = comboBoxGroupByTerm.SelectedItem as Term;

			int idx;
			if (listBoxGroupBy.SelectedIndex >= 0)
			{
				idx = listBoxGroupBy.SelectedIndex + 1;
			}
			else
			{
				idx = currentReport.Groupings.Count();
			}

			ObservableCollection<Term> groupings = listBoxGroupBy.ItemsSource as ObservableCollection<Term>;
			groupings.Insert(idx, currentSelection);
			currentReport.Groupings.Insert(idx, currentSelection);
			listBoxGroupBy.SelectedItem = (currentSelection);
			buttonGroupByTermAdd.IsEnabled = false;
			GuiTools.SetContentState(listBoxGroupBy, GuiTools.ContentState.Complete);

			EvaluateSave();
		}

		/// <summary>
		/// Enables the add button only while the grouping list is bound, the term is not already in
		/// it, and fewer than 5 groupings exist. Example: with 5 groupings, every term is refused.
		/// </summary>
		private void comboBoxGroupByTerm_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (comboBoxGroupByTerm.SelectedItem == null)
			{
				buttonGroupByTermAdd.IsEnabled = false;
			}
			else
			{
				ObservableCollection<Term> groupings = listBoxGroupBy.ItemsSource as ObservableCollection<Term>;
				if (groupings == null || groupings.Contains(comboBoxGroupByTerm.SelectedItem) || currentReport.Groupings.Count() >= 5)
				{
					buttonGroupByTermAdd.IsEnabled = false;
				}
				else
				{
					buttonGroupByTermAdd.IsEnabled = true;
				}
			}
		}

		private void listBoxGroupBy_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UpdateGroupByButtons();
		}

		/// <summary>
		/// Removes the selected grouping from both lists and selects its predecessor or the new
		/// first item. It then reevaluates the add button, because the removed term may be added
		/// again.
		/// </summary>
		private void buttonGroupByTermRemove_Click(object sender, RoutedEventArgs e)
		{
			if (listBoxGroupBy.SelectedItem == null)
			{
				return;
			}
			int idxFrom = listBoxGroupBy.SelectedIndex;
			Term term = listBoxGroupBy.SelectedItem as Term;
			ObservableCollection<Term> groupings = listBoxGroupBy.ItemsSource as ObservableCollection<Term>;
			groupings.Remove(term);
			currentReport.Groupings.Remove(term);
			if (currentReport.Groupings.Count() == 0)
			{
				GuiTools.SetContentState(listBoxGroupBy, GuiTools.ContentState.Missing);
				UpdateGroupByButtons();
			}
			else if (idxFrom == 0)
			{
				listBoxGroupBy.SelectedItem = (groupings.ElementAt(0));
				UpdateGroupByButtons();
			}
			else
			{
				listBoxGroupBy.SelectedItem = (groupings.ElementAt(idxFrom - 1));
				UpdateGroupByButtons();
			}
			comboBoxGroupByTerm_SelectionChanged(null, null);
			EvaluateSave();
		}

		/// <summary>
		/// Moves the grouping one place up, then rebuilds the report list from the bound list so
		/// the report keeps the displayed order.
		/// </summary>
		private void buttonGroupByTermUp_Click(object sender, RoutedEventArgs e)
		{
			if (listBoxGroupBy.SelectedItem == null)
			{
				return;
			}
			int idxFrom = listBoxGroupBy.SelectedIndex;
			if (idxFrom == 0)
			{
				return;
			}
			ObservableCollection<Term> groupings = listBoxGroupBy.ItemsSource as ObservableCollection<Term>;
			groupings.Move(idxFrom, idxFrom - 1);
			currentReport.Groupings = new List<Term>(groupings);
			UpdateGroupByButtons();
			EvaluateSave();
		}

		/// <summary>
		/// Mirror of the up move; the last grouping cannot move down.
		/// </summary>
		private void buttonGroupByTermDown_Click(object sender, RoutedEventArgs e)
		{
			if (listBoxGroupBy.SelectedItem == null)
			{
				return;
			}
			int idxFrom = listBoxGroupBy.SelectedIndex;
			ObservableCollection<Term> groupings = listBoxGroupBy.ItemsSource as ObservableCollection<Term>;
			if (idxFrom == (groupings.Count - 1))
			{
				return;
			}
			groupings.Move(idxFrom, idxFrom + 1);
			currentReport.Groupings = new List<Term>(groupings);
			UpdateGroupByButtons();
			EvaluateSave();
		}

		/// <summary>
		/// Asks before discarding a modified report, then closes the workspace and re-enables the
		/// selection panel that UserControl_Loaded disabled.
		/// </summary>
		private void buttonClose_Click(object sender, RoutedEventArgs e)
		{
			if (HasWorkspaceChanged())
			{
				if (!GuiTools.ShowYesNoDialog(Properties.ReportLanguage.CONFIRM_SKIP_CHANGED_REPORT_DIALOG_TEXT))
				{
					return;
				}
			}
			DeselectReport();
			mainWindow.myCustomSelect.IsEnabled = true ;
			mainWindow.myCustomFilter.UpdateButtons(); 
		}

		/// <summary>
		/// Disables the report selection panel while this workspace is shown.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			mainWindow.myCustomSelect.IsEnabled = false;
		}

	}
}
