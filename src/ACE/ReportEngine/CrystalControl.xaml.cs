/*
 * Hosts a Crystal Reports viewer and builds its report document from a Report. It writes the
 * layout bytes to a temporary .rpt file and points the document's tables at an XML schema file. It
 * then fills the layout's formula fields, turns the filter settings into a record selection
 * formula, and loads rows from one stored procedure call per time period into a DataSet.
 * ShowReport and ExportReport both go through InitializeDocument, which loads the layout, then
 * sets parameters, then loads data. That order matters because the layout load sets
 * StoredProcedureAffix, which every field reference built later contains, and the parameter step
 * fills the values the data step sends. ShutDown closes the document and deletes the temporary
 * files.
 */
#pragma warning disable CG0001

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using ACE.ReportLib;
using ACE.ReportProtocol;
using ACE.InformantAPI;
using ACE.CGCommon;

using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using CrystalDecisions.ReportAppServer.DataDefModel;
using CrystalDecisions.ReportAppServer.Controllers;
using ACE.FormulaParser;

using Table = CrystalDecisions.CrystalReports.Engine.Table;
using Filter = ACE.ReportLib.Filter;

namespace ACE.ReportEngine
{
	/// <summary>
	/// Interaction logic for CrystalControl.xaml
	/// </summary>
	public partial class CrystalControl : UserControl
	{
		/// <summary>
		/// Sets defaults so a caller only has to assign Report, plus the export settings when
		/// exporting: an empty NamedFilter and comment, Crystal as export format, numeric
		/// formatting on, and a viewer without copy, open, refresh and side-panel buttons.
		/// </summary>
		public CrystalControl()
		{
			InitializeComponent();

			TemporaryFile = true;
			CrystalDocument = new ReportDocument();

			ReportParameters = new ReportParameters();
			ReportParameters.FilterSettings = new NamedFilter();
			ReportParameters.Comment = "";
			ReportExportFile = "";
			ReportExportDir = "";
			ReportFormat = ReportExportFormat.Crystal;
			NumericFormatting = true;

			Grouping = new StringBuilder();
			GroupingTerms = new StringBuilder();

			crystalReportsViewer.EnableToolTips = true;
			crystalReportsViewer.MatchCase = false;
			crystalReportsViewer.MatchWholeWord = false;
			crystalReportsViewer.ShowCopyButton = false;
			crystalReportsViewer.ShowExportButton = true;
			crystalReportsViewer.ShowGoToPageButton = true;
			crystalReportsViewer.ShowLogo = false;
			crystalReportsViewer.ShowNextPageButton = true;
			crystalReportsViewer.ShowOpenFileButton = false;
			crystalReportsViewer.ShowPrevPageButton = true;
			crystalReportsViewer.ShowPrintButton = true;
			crystalReportsViewer.ShowRefreshButton = false;
			crystalReportsViewer.ShowSearchTextButton = true;
			crystalReportsViewer.ShowStatusbar = true;
			crystalReportsViewer.ShowToggleSidePanelButton = false;
			crystalReportsViewer.ShowToolbar = true;
			
			crystalReportsViewer.ViewerCore.ZoomFactor = 100;
			crystalReportsViewer.ViewerCore.EnableDrillDown = true;
			// Refresh is off in both the toolbar and the viewer core; the rows shown are the
			// DataSet handed over by SetReportData.
			crystalReportsViewer.ViewerCore.EnableRefresh = false;
			crystalReportsViewer.ViewerCore.AllowedExportFormats = 1023;
		}

		/// <summary>
		/// One document serves the control's whole lifetime; each layout load gives it a new
		/// FileName, and ShutDown closes and disposes it.
		/// </summary>
		private ReportDocument CrystalDocument { get; set; }

		private string _fileName;
		/// <summary>
		/// Passed to CodeGenerator for simple tailored formulas; ExportReport turns it off for the
		/// Excel and XML formats, and no code here turns it back on.
		/// </summary>
		private bool NumericFormatting;
		
		#region Public properties

		public Report Report { get; set; }
		public ReportParameters ReportParameters { get; set; }
		public string ReportExportFile { get; set; }
		public string ReportExportDir { get; set; }
		public ReportExportFormat ReportFormat { get; set; }

		public int ZoomFactor
		{
			get { return crystalReportsViewer.ViewerCore.ZoomFactor; }
			set { crystalReportsViewer.ViewerCore.ZoomFactor = value; }
		}

		public bool? MatchCase
		{
			get { return crystalReportsViewer.MatchCase; }
			set { crystalReportsViewer.MatchCase = value; }
		}
	
		public bool? MatchWholeWord
		{
			get { return crystalReportsViewer.MatchWholeWord; }
			set { crystalReportsViewer.MatchWholeWord = value; }
		}

		/// <summary>
		/// Setting the path also assigns it to the Crystal document; ShutDown deletes the file at
		/// this path when TemporaryFile is true.
		/// </summary>
		public string FileName
		{
			set
			{
				_fileName = value;
				CrystalDocument.FileName = _fileName;
			}
			get { return _fileName;}
		}

		/// <summary>
		/// Set as a side effect of reading ReportTempFile, to the .xsd file sharing the .rpt file's
		/// random base name; SetReportDataConnection writes the schema there.
		/// </summary>
		public string SchemaFileName { get; set; }

		/// <summary>
		/// False only after ShowReport ran without a Report; ShutDown then keeps the files at
		/// FileName and SchemaFileName.
		/// </summary>
		private bool TemporaryFile { get; set; }

		private Filter FilterSettings
		{
			get { return ReportParameters.FilterSettings; }
		}

		/// <summary>
		/// Max number of items for each term in a filter when
		/// checking for max filter string length
		/// </summary>
		private int MaxFilterValues
		{
			get { return 40; }
		}

		/// <summary>
		/// Filter limitation for Crystal reports
		/// </summary>
		private int MaxFilterStringLength
		{
			get { return 254; }
		}

		private TimeUnit TimeUnit
		{
			get { return ReportParameters.TimeUnit; }
		}

		private string TimePeriodString
		{
			get { return ReportParameters.TimePeriod.ToAbsoluteTimePeriod(); } 
		}

		private TimePeriod TimePeriod
		{
			get { return ReportParameters.TimePeriod; }
		}

		public string ReportComment { get { return ReportParameters.Comment; } }

		public string ReportName
		{
			get { return CrystalDocument.SummaryInfo.ReportTitle; }
			set { CrystalDocument.SummaryInfo.ReportTitle = value; }
		}

		public bool Global { get; set; }

		private string PeriodParamValue { get; set; }
		private string OrgAreaParamValue { get; set; }
		private string AreaParamValue { get; set; }
		private string ErrandParamValue { get; set; }
		private string LangParamValue { get; set; }

		/// <summary>
		/// Returns the SpName of the first statistics unit whose TimeUnit matches the chosen one;
		/// with no match it is an empty string, which then flows into StoredProcedureAffix and the
		/// stored procedure call.
		/// </summary>
		private string StoredProcedure
		{
			get
			{
				string spName = "";
				foreach (StatCollectionUnit unit in Report.StatCollection.Units)
				{
					if (unit.TimeUnit == TimeUnit)
					{
						spName = unit.SpName;
						break;
					}
				}
				return spName;
			}
		}

		/// <summary>
		/// Table prefix inside every field reference built by CrystalTermString; formulas and
		/// filters therefore have to be built after GetStandardReportObject or
		/// GetTailoredReportObject has set it.
		/// </summary>
		private string StoredProcedureAffix { get; set; }

		/// <summary>
		/// Decides in SetReportParameters whether org_gui_description or subarea_gui_description
		/// feeds the area list parameter.
		/// </summary>
		private bool OrgAreaReport { get { return Report.StatCollection.OrgAreaCollection; } }

		private StringBuilder Grouping { get; set; }

		private StringBuilder GroupingTerms { get; set; }

		#endregion

		#region Initialize report engine

		/// <summary>
		/// Load the standard report layout for the selected time unit
		/// </summary>
		private void GetStandardReportObject()
		{
			// InitializeDocument sends only a StandardReport here; the layout bytes of the first
			// unit matching TimeUnit go to a fresh temporary .rpt file, and reading ReportTempFile
			// also picks a new schema file name.
			StandardReport stdReport = (StandardReport)Report;

			foreach (StandardReportUnit unit in stdReport.Units)
			{
				if (unit.TimeUnit == TimeUnit)
				{
					string sTempFile = ReportTempFile;
					File.WriteAllBytes(sTempFile, unit.LayoutObject);
					FileName = sTempFile;
					break;
				}
			}

			// No unit for the chosen time unit fails, also when an earlier load left a FileName.
			if (FileName == null || !stdReport.Units.Exists(u => u.TimeUnit == TimeUnit))
			{
				throw new Exception("Standard report layout not found");
			}

			// Standard layouts read from the collection's own stored procedure table, so a
			// reference reads like {spname;1.term}.
			StoredProcedureAffix = StoredProcedure + ";1";

			CrystalDecisions.ReportAppServer.ClientDoc.ISCDReportClientDocument Client = CrystalDocument.ReportClientDocument;
			// Points every table of the layout at the schema file just named; the rows themselves
			// arrive later through SetReportData.
			SetReportDataConnection();
		}

		private void GetTailoredReportObject(bool bComplete)
		{
			TailoredReport tailoredReport = (TailoredReport)Report;

			// A new pair of temporary file names is chosen on each call, including each
			// CheckFormulaInit.
			string sTempFile = ReportTempFile;
			File.WriteAllBytes(sTempFile, tailoredReport.Layout.LayoutObject);
			FileName = sTempFile;

			if (FileName == null)
			{
				throw new Exception("Tailored report layout not found");
			}

			// Tailored layouts always use the dispatcher table whatever the time unit, so field
			// references read {StatRptDispatcher;1.term}.
			StoredProcedureAffix = "StatRptDispatcher;1";
			SetReportDataConnection();
			// Verification and refresh run against the connection just applied, before any formula
			// text is replaced.
			CrystalDocument.VerifyDatabase();
			CrystalDocument.Refresh();

			// Each grouping becomes ToText({StatRptDispatcher;1.term}); from the second one on, a
			// separator expression joins it to the text before it, and GroupingTerms gets ", ".
			// Groupings named Queue and Area give the names "Queue, Area".
			bool bAfterFirstGroup = false;
			Grouping.Clear();
			GroupingTerms.Clear();
			foreach (Term term in tailoredReport.Groupings)
			{
				if (bAfterFirstGroup)
				{
					Grouping.Append("+Space(1)+ChrW(47)+Space(1)+");
					GroupingTerms.Append(", ");
				}
				Grouping.Append("ToText(");
				Grouping.Append(CrystalTermString(term));
				Grouping.Append(")");
				GroupingTerms.Append(term.GuiName);
				bAfterFirstGroup = true;
			}

			// Derived formulas are only set when the collection has the term they test for, since
			// CrystalFormulaString only rewrites references to terms of this collection.
			if (Report.StatCollection.Terms.Find(t => (t.DbName == "time_ready")) != null)
			{
				SetTailoredReportFormula("TotalTime", CrystalFormulaString("{time_ready}+{time_oncall}+{time_email}+{time_chat}+{time_paused}+{time_wrapup}"));
			}

			if (TimeUnit == DatabaseCache.TimeUnits.Day)
			{
				// Parses the hh:mm:ss start and stop times from character positions 1-2, 4-5 and
				// 7-8 into seconds and adds a day when the stop is before the start. Start
				// 23:30:00 (84600) and stop 00:15:00 (900) give -83700 + 86400 = 2700.
				SetTailoredReportFormula("DiffTime", CrystalFormulaString("local numberVar st := ToNumber({interval_start_time} [1 To 2])*3600 + " +
					"ToNumber({interval_start_time} [4 To 5])*60+ToNumber({interval_start_time} [7 To 8]); " +
					"local numberVar et := ToNumber({interval_stop_time} [1 To 2])*3600 + " +
					"ToNumber({interval_stop_time} [4 To 5])*60+ " +
					"ToNumber({interval_stop_time} [7 To 8]); " +
					"local numberVar dt; " +
					"if (et - st) >= 0 then " +
					"dt := et - st " +
					"else " +
					"dt := (et - st) + (3600*24);"));
			}
			else if (Report.StatCollection.Terms.Find(t => (t.DbName == "avg_agents")) != null)
			{
				// For other time units the value is avg_agents minus itself plus one, that is 1.
				SetTailoredReportFormula("DiffTime", CrystalFormulaString("{avg_agents}-{avg_agents}+1"));
			}

			if (Report.StatCollection.Terms.Find(t => (t.DbName == "contacts_established")) != null)
			{
				SetTailoredReportFormula("Established", CrystalFormulaString("{contacts_established}+{contacts_reestablished}"));
			}

			if (Report.StatCollection.Terms.Find(t => (t.DbName == "ivr_calls_ans")) != null)
			{
				SetTailoredReportFormula("AllIVRCallsAns", CrystalFormulaString("{ivr_calls_ans}+{ivr_calls_requeued_ans}"));
			}

			// Only a full load of a hierarchical layout places columns; CheckFormulaInit passes
			// false and leaves the layout's own column formulas in place.
			if (bComplete && tailoredReport.Layout.LayoutType == LayoutType.Hierarchical)
			{
				// Columns start at offset 480 and each takes an equal share of MaxWidth, with the
				// field 120 narrower than its column. With MaxWidth 10000 and 4 formulas, iWidth
				// is 2500, fields are 2380 wide and start at 480, 2980, 5480 and 7980.
				int iOff = 480;
				int iCount = tailoredReport.Formulas.Count();
				if (iCount > tailoredReport.Layout.MaxFormulas)
				{
					iCount = tailoredReport.Layout.MaxFormulas;
				}
				
				// With no formulas nothing is divided, so a zero count never reaches the division.
				if (iCount > 0)
				{
					int iWidth = tailoredReport.Layout.MaxWidth / iCount;
					int iFieldWidth = iWidth - 120;
					// WideColumns is forced off by ExportReport for the Excel and XML formats
					// before this runs.
					bool bAllowGrow = tailoredReport.WideColumns;

					int i = 1;
					foreach (TailoredReportFormula item in tailoredReport.Formulas)
					{
						if (i > iCount)
							break;

						string sHeadingName;
						string sDataName;
						string sSumName;
						string sTotalName;
						string sHeadingText;
						string sDataText;
						string sSumText;
						string sTotalText;
						Alignment alignment;

						ReportObjects columns = CrystalDocument.ReportDefinition.ReportObjects;

						// Complex formulas carry their three texts ready-made and keep default
						// alignment; simple ones are generated by CodeGenerator from the formula,
						// the groupings and NumericFormatting, and their alignment word maps to a
						// Crystal alignment, with any other word giving the default.
						if (item is TailoredReportComplexFormula)
						{
							TailoredReportComplexFormula complex = (TailoredReportComplexFormula)item;
							sDataText = complex.DataFormula;
							sSumText = complex.GroupFormula;
							sTotalText = complex.TotalingFormula;
							alignment = Alignment.DefaultAlign;
						}
						else
						{
							TailoredReportSimpleFormula simple = (TailoredReportSimpleFormula)item;
							CodeGenerator gen = new CodeGenerator(simple, tailoredReport.Groupings, NumericFormatting);
							sDataText = gen.GenerateInternalDetailCode();
							sSumText = gen.GenerateInternalGroupingCode();
							sTotalText = gen.GenerateInternalSummaryCode();

							switch (simple.FormulaFormat.Alignment)
							{
								case "left":
									alignment = Alignment.LeftAlign;
									break;
								case "right":
									alignment = Alignment.RightAlign;
									break;
								case "center":
									alignment = Alignment.HorizontalCenterAlign;
									break;
								default:
									alignment = Alignment.DefaultAlign;
									break;
							}
						}

						// Formula fields are named Heading1, Data1, Sum1, Total1 and so on, while
						// the report objects showing them carry one more trailing 1, so column 3
						// uses formula Data3 shown by object Data31. A missing object or one that
						// is not a field is skipped, but its formula is still set.
						sHeadingName = "Heading" + (i).ToString();
						ReportObject headingCol = CrystalDocument.ReportDefinition.ReportObjects[sHeadingName + "1"];
						if (headingCol != null)
						{
							if (headingCol.Kind == ReportObjectKind.FieldObject)
							{
								FieldObject headingColObject = headingCol as FieldObject;
								headingColObject.ObjectFormat.HorizontalAlignment = Alignment.LeftAlign;
								// In wide-column mode headings may grow vertically, while data and
								// sum cells below may not; headings are always left aligned.
								if (bAllowGrow)
								{
									headingColObject.Left = iOff;
									headingColObject.Width = iFieldWidth;
									headingColObject.ObjectFormat.EnableCanGrow = true;
								}
							}
						}

						SetTailoredReportFormula(sHeadingName, CrystalString(item.GuiDescription));

						sDataName = "Data" + (i).ToString();
						ReportObject dataCol = CrystalDocument.ReportDefinition.ReportObjects[sDataName + "1"];
						if (dataCol != null)
						{
							if (dataCol.Kind == ReportObjectKind.FieldObject)
							{
								FieldObject dataColObject = dataCol as FieldObject;
								dataColObject.ObjectFormat.HorizontalAlignment = alignment;
								if (bAllowGrow)
								{
									// The ToText wrapping happens only when the Data object exists
									// as a field, so the formula text then differs from the
									// generated one.
									sDataText = "ToText(" + sDataText + ")";
									dataColObject.Left = iOff;
									dataColObject.Width = iFieldWidth;
									dataColObject.ObjectFormat.EnableCanGrow = false;
								}
							}
						}
						SetTailoredReportFormula(sDataName, CrystalFormulaString(sDataText));

						sSumName = "Sum" + (i).ToString();
						ReportObject sumCol = CrystalDocument.ReportDefinition.ReportObjects[sSumName + "1"];
						if (sumCol != null)
						{
							if (sumCol.Kind == ReportObjectKind.FieldObject)
							{
								FieldObject sumColObject = sumCol as FieldObject;
								sumColObject.ObjectFormat.HorizontalAlignment = alignment;
								if (bAllowGrow)
								{
									sSumText = "ToText(" + sSumText + ")";
									sumColObject.Left = iOff;
									sumColObject.Width = iFieldWidth;
									sumColObject.ObjectFormat.EnableCanGrow = false;
								}
							}
						}
						SetTailoredReportFormula(sSumName, CrystalFormulaString(sSumText));

						sTotalName = "Total" + (i).ToString();
						// Totals get their formula without any object positioning or alignment.
						SetTailoredReportFormula(sTotalName, CrystalFormulaString(sTotalText));

						// Moves the next column right by one full column width, not by the
						// narrower field width.
						iOff += iWidth;
						i++;
					}
				}

				// The last-changed time is written as a quoted string literal.
				SetTailoredReportFormula("ChangeTime", CrystalString(tailoredReport.LastChangedTime.ToString()));

				// Each flag of the tailored report sets suppression on sections found by their
				// layout names; three page header sections share DisablePageHeader, and
				// GroupFooterSection3 also takes the page-break flag. Sections not named here keep
				// the layout's settings.
				foreach (Section section in CrystalDocument.ReportDefinition.Sections)
				{
					if (section.Name == "PageHeaderSection1" ||
						section.Name == "PageHeaderSection3" ||
						section.Name == "PageHeaderSection4")
					{
						section.SectionFormat.EnableSuppress = tailoredReport.DisablePageHeader;
					}
					else if (section.Name == "GroupHeaderSection1")
					{
						section.SectionFormat.EnableSuppress = tailoredReport.DisableGroupHeader;
					}
					else if (section.Name == "GroupFooterSection1")
					{
						section.SectionFormat.EnableSuppress = tailoredReport.DisableGroupSeparator;
					}
					else if (section.Name == "GroupFooterSection3")
					{
						section.SectionFormat.EnableSuppress = tailoredReport.DisableGroupFooter;
						section.SectionFormat.EnableNewPageAfter = tailoredReport.EnableGroupPageBreak;
					}
					else if (section.Name == "ReportFooterSection1")
					{
						section.SectionFormat.EnableSuppress = tailoredReport.DisableTotaling;
					}
				}

				foreach (Area area in CrystalDocument.ReportDefinition.Areas)
				{
					if (area.Name == "DetailArea1")
					{
						// When drill-down is allowed, the detail area is hidden until a group is
						// drilled into.
						area.AreaFormat.EnableHideForDrillDown = !tailoredReport.DisableDrillDown;
						break;
					}
				}

				ReportObject customObjectRow;

				// PictureGlobal shows only for global reports and PicturePersonal only for
				// personal ones; each numbered picture below shows only when a media entry with
				// its media kind and direction exists.
				customObjectRow = CrystalDocument.ReportDefinition.ReportObjects["PictureGlobal"];
				if (customObjectRow != null)
				{
					if (customObjectRow is PictureObject)
					{
						customObjectRow.ObjectFormat.EnableSuppress = !tailoredReport.Global;
					}
				}

				customObjectRow = CrystalDocument.ReportDefinition.ReportObjects["PicturePersonal"];
				if (customObjectRow != null)
				{
					if (customObjectRow is PictureObject)
					{
						customObjectRow.ObjectFormat.EnableSuppress = tailoredReport.Global;
					}
				}

				customObjectRow = CrystalDocument.ReportDefinition.ReportObjects["Picture1"];
				if (customObjectRow != null)
				{
					if (customObjectRow is PictureObject)
					{
						ReportMedia media = tailoredReport.Media.Find(m => (m.Media == Media.Cg_Logo && m.Direction == Direction.Header));
						customObjectRow.ObjectFormat.EnableSuppress = media ==  null;
					}
				}
				
				customObjectRow = CrystalDocument.ReportDefinition.ReportObjects["Picture2"];
				if (customObjectRow != null)
				{
					if (customObjectRow is PictureObject)
					{
						ReportMedia media = tailoredReport.Media.Find(m => (m.Media == Media.Custom && m.Direction == Direction.Header));
						customObjectRow.ObjectFormat.EnableSuppress = media == null;
					}
				}

				customObjectRow = CrystalDocument.ReportDefinition.ReportObjects["Picture3"];
				if (customObjectRow != null)
				{
					if (customObjectRow is PictureObject)
					{
						ReportMedia media = tailoredReport.Media.Find(m => (m.Media == Media.Cg_Logo && m.Direction == Direction.Footer));
						customObjectRow.ObjectFormat.EnableSuppress = media == null;
					}
				}
				
				customObjectRow = CrystalDocument.ReportDefinition.ReportObjects["Picture4"];
				if (customObjectRow != null)
				{
					if (customObjectRow is PictureObject)
					{
						ReportMedia media = tailoredReport.Media.Find(m => (m.Media == Media.Cg_Logo && m.Direction == Direction.Disclaimer));
						customObjectRow.ObjectFormat.EnableSuppress = media == null;
					}
				}

				customObjectRow = CrystalDocument.ReportDefinition.ReportObjects["Picture5"];
				if (customObjectRow != null)
				{
					if (customObjectRow is PictureObject)
					{
						ReportMedia media = tailoredReport.Media.Find(m => (m.Media == Media.Idc_Logo && m.Direction == Direction.Header));
						customObjectRow.ObjectFormat.EnableSuppress = media == null;
					}
				}
			}
		}

		/// <summary>
		/// Finds the formula by name in the client document's data definition and writes the text
		/// into the engine definition's formula at that same position. Returns null when the name
		/// is absent, leaving the layout unchanged; only CheckFormula uses the result.
		/// </summary>
		private FormulaFieldDefinition SetTailoredReportFormula(string fieldName, string formulaText)
		{
			FormulaFieldDefinition formulaField = null;

			Fields formulaFields = CrystalDocument.ReportClientDocument.DataDefController.DataDefinition.FormulaFields;

			int lPos = formulaFields.Find(fieldName, CrFieldDisplayNameTypeEnum.crFieldDisplayNameFormula, CeLocale.ceLocaleUserDefault);

			if (lPos > -1)
			{
				formulaField = CrystalDocument.DataDefinition.FormulaFields[lPos];
				if (formulaField != null)
				{
					formulaField.Text = formulaText;
				}
			}

			return formulaField;
		}

		/// <summary>
		/// A null value gives an empty text. The second assignment replaces the truncated text
		/// with the full value, so no truncation actually takes effect.
		/// </summary>
		private string CrystalString(string fieldValue)
		{
			string output = "";
			int maxLength = (fieldValue == null) ? 0 : fieldValue.Length;
			if (maxLength > MaxFilterStringLength)
			{
				maxLength = MaxFilterStringLength;
			}

			if (fieldValue != null)
			{
				output = "\"" + fieldValue.Substring(0, maxLength) + "\"";
			}
			if (fieldValue != null)
			{
				// A value of Queue A becomes the literal "Queue A" with its double quotes.
				output = "\"" + fieldValue + "\"";
			}

			return (output);
		}

		/// <summary>
		/// Rewrites plain {term} references into table references: with the dispatcher prefix,
		/// {contacts_established} becomes {StatRptDispatcher;1.contacts_established}. Only terms of
		/// this report's collection are rewritten; other braces stay as written.
		/// </summary>
		private string CrystalFormulaString(string formulaText)
		{
			string output = formulaText;
			foreach (Term term in Report.StatCollection.Terms)
			{
				output = output.Replace("{" + term.DbName + "}", CrystalTermString(term));
			}
			return (output);
		}

		/// <summary>
		/// With affix StatRptDispatcher;1 and term calls_offered the result is
		/// {StatRptDispatcher;1.calls_offered}.
		/// </summary>
		private string CrystalTermString(Term term)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("{");
			sb.Append(StoredProcedureAffix);
			sb.Append(".");
			sb.Append(term.DbName);
			sb.Append("}");
			return (sb.ToString());
		}

		/// <summary>
		/// Compose crystal filter string
		/// </summary>
		private string BuildFilterString(int maxValues)
		{
			// Builds the readable filter description shown in {@ReportFilter}; the record
			// selection formula itself is built separately in SetReportParameters.
			StringBuilder sb = new StringBuilder();
			sb.Append("");
			if (FilterSettings != null)
			{
				// Sorting gives the terms a fixed order in the text; terms not in this report's
				// collection are left out.
				FilterSettings.Sort();
				foreach (FilterTerm filterTerm in FilterSettings.FilterTerms)
				{
					Term term = Report.StatCollection.Terms.Find(t => t.DbName == filterTerm.Term.DbName);
					if (term != null)
					{
						bool partlyComplete = false;
						// A value term with values A and B on a term named Queue gives "[Queue= A,
						// B] ".
						if (filterTerm is FilterValuesTerm)
						{
							FilterValuesTerm filterValuesTerm = filterTerm as FilterValuesTerm;
							if (filterValuesTerm.FilterValues.Count > 0)
							{
								partlyComplete = false;
								sb.Append("[");
								sb.Append(filterValuesTerm.Term.GuiName);
								sb.Append("= ");
								int maxCnt = 1;
								foreach (string value in filterValuesTerm.FilterValues)
								{
									// The cap applies only once maxValues is 40 or less, so the
									// first call with 41 lists every value; after maxValues values
									// the list ends in ", ...".
									if (maxValues <= MaxFilterValues && maxCnt > maxValues)
									{
										sb.Append(", ...");
										break;
									}
									if (partlyComplete)
									{
										sb.Append(", ");
									}
									sb.Append(value);
									maxCnt++;
									partlyComplete = true;
								}
								sb.Append("] ");
							}
						}
						else 
						{
							// Any term that is not a value list is handled as an interval, and
							// only Int and Double intervals add text.
							FilterIntervalTerm filterIntervalTerm = filterTerm as FilterIntervalTerm;
							if (filterIntervalTerm.Term.TermDatatype == TermDataType.Int || filterIntervalTerm.Term.TermDatatype == TermDataType.Double)
							{
								partlyComplete = false;
								sb.Append("[");
								sb.Append(filterIntervalTerm.Term.GuiName);
								// Included bounds 5 and 10 give "[Calls= 5-10] ", a lower bound
								// only gives "[Calls>= 5] ", an upper bound only gives "[Calls<=
								// 10] ".
								if (filterIntervalTerm.Include)
								{
									if (filterIntervalTerm.LowerValue != "")
									{
										if (filterIntervalTerm.UpperValue != "")
										{
											sb.Append("= ");
										}
										else
										{
											sb.Append(">= ");
										}
										sb.Append(filterIntervalTerm.LowerValue);
									}
									if ((filterIntervalTerm.LowerValue != "") && (filterIntervalTerm.UpperValue != ""))
									{
										sb.Append("-");
									}
									if (filterIntervalTerm.UpperValue != "")
									{
										if (filterIntervalTerm.LowerValue == "")
										{
											sb.Append("<= ");
										}
										sb.Append(filterIntervalTerm.UpperValue);
									}
								}
								else if (!filterIntervalTerm.Include)
								{
									// Excluded bounds 5 and 10 give "[Calls<>5-10] "; a single
									// bound gives "<>" before that value.
									if (filterIntervalTerm.LowerValue != "")
									{
										sb.Append("<>"); 
										sb.Append(filterIntervalTerm.LowerValue);
									}
									if ((filterIntervalTerm.LowerValue != "") && (filterIntervalTerm.UpperValue != ""))
									{
										sb.Append("-");
									}
									if (filterIntervalTerm.UpperValue != "")
									{
										if (filterIntervalTerm.LowerValue == "")
										{
											sb.Append("<>");
										}
										sb.Append(filterIntervalTerm.UpperValue);
									}
								}
								sb.Append("] ");
							}
						}
					}
				}

				// Text longer than 254 characters is rebuilt with one value fewer per term, down
				// to 0 values, where each value term shows only "[Name= , ...] ". At 0 the result
				// is returned whatever its length.
				if ((maxValues > 0) && (sb.Length > MaxFilterStringLength))
				{
					sb.Clear();
					sb.Append(BuildFilterString(maxValues - 1));
				}
			}

			return (sb.ToString());
		}

		private void SetReportParameters()
		{
			// The period parameter is empty for the Current time unit, else the absolute form of
			// the chosen period.
			if (TimeUnit == DatabaseCache.TimeUnits.Current)
			{
				PeriodParamValue = "";
			}
			else
			{
				PeriodParamValue = TimePeriodString;
			}

			if (Report.StatCollection.HasLanguageParam)
			{
				LangParamValue = ReportUser.CurrentUser.LangName;
			}
			else
			{
				LangParamValue = "";
			}

			// The three list values start empty and are filled only by matching filter terms
			// below; SetReportData sends them to the stored procedure.
			OrgAreaParamValue = "";
			AreaParamValue = "";
			ErrandParamValue = "";

			// Creating the filter from FilterTerms
			StringBuilder sb = new StringBuilder();
			// Marks whether a condition is already in sb, so later conditions are joined with AND.
			bool alreadyFiltered = false;
			if (FilterSettings != null)
			{
				FilterSettings.Sort();
				foreach (FilterTerm filterTerm in FilterSettings.FilterTerms)
				{
					Term term = Report.StatCollection.Terms.Find(t => t.DbName == filterTerm.Term.DbName);
					if (term != null)
					{
						// paramOutput collects the values as a tilde-separated list for a stored
						// procedure parameter, while paramFilter collects the same term as a
						// record selection condition; which of them is used is decided further
						// down.
						StringBuilder paramOutput = new StringBuilder();
						StringBuilder paramFilter = new StringBuilder();
						bool partlyComplete = false;
						if (filterTerm is FilterValuesTerm)
						{
							FilterValuesTerm filterValuesTerm = filterTerm as FilterValuesTerm;
							if (filterValuesTerm.FilterValues.Count > 0)
							{
								partlyComplete = false;
								paramFilter.Append("(");
								paramFilter.Append(CrystalTermString(filterValuesTerm.Term));
								paramFilter.Append(" in [");
								foreach (string value in filterValuesTerm.FilterValues)
								{
									if (partlyComplete)
									{
										paramOutput.Append("~");
										paramFilter.Append(",");
									}

									// Backslashes are doubled before tildes are escaped, so the
									// added backslashes are not doubled again. Values a~b and c
									// give the list a\~b~c.
									StringBuilder escapedValue = new StringBuilder(value);
									escapedValue.Replace(@"\", @"\\");
									escapedValue.Replace("~", "\\~");

									paramOutput.Append(escapedValue.ToString());
									// Only values of string terms are quoted inside the Crystal
									// "in [...]" list.
									bool bQuoted = filterValuesTerm.Term.TermDatatype == TermDataType.String;
									if (bQuoted)
										paramFilter.Append("\"");
									paramFilter.Append(value);
									if (bQuoted)
										paramFilter.Append("\"");
									partlyComplete = true;
								}
								paramFilter.Append("])");
							}
						}
						else
						{
							FilterIntervalTerm filterIntervalTerm = filterTerm as FilterIntervalTerm;
							if (filterIntervalTerm.Term.TermDatatype == TermDataType.Int || filterIntervalTerm.Term.TermDatatype == TermDataType.Double)
							{
								partlyComplete = false; 
								// Included bounds 5 and 10 give (({T}>=5) AND ({T}<=10)); excluded
								// bounds give (({T}<5) OR ({T}>10)); a single bound gives one
								// comparison inside the same parentheses.
								paramFilter.Append("((");
								paramFilter.Append(CrystalTermString(filterIntervalTerm.Term));
								if (filterIntervalTerm.Include)
								{
									if (filterIntervalTerm.LowerValue != "")
									{
										paramFilter.Append(">=");
										paramFilter.Append(filterIntervalTerm.LowerValue);
									}
									if ((filterIntervalTerm.LowerValue != "") && (filterIntervalTerm.UpperValue != ""))
									{
										paramFilter.Append(") AND (");
										paramFilter.Append(CrystalTermString(filterIntervalTerm.Term));
									}
									if (filterIntervalTerm.UpperValue != "")
									{
										paramFilter.Append("<=");
										paramFilter.Append(filterIntervalTerm.UpperValue);
									}
								}
								else if (!filterIntervalTerm.Include)
								{
									if (filterIntervalTerm.LowerValue != "")
									{
										paramFilter.Append("<");
										paramFilter.Append(filterIntervalTerm.LowerValue);
									}
									if ((filterIntervalTerm.LowerValue != "") && (filterIntervalTerm.UpperValue != ""))
									{
										paramFilter.Append(") OR (");
										paramFilter.Append(CrystalTermString(filterIntervalTerm.Term));
									}
									if (filterIntervalTerm.UpperValue != "")
									{
										paramFilter.Append(">");
										paramFilter.Append(filterIntervalTerm.UpperValue);
									}
								}
								paramFilter.Append("))");
							}
						}

						// A list over 8000 characters is replaced by a single space.
						if (paramOutput.Length > 8000)
						{
							paramOutput.Clear();
							paramOutput.Append(" ");
						}

						// For organisation-area collections with an area list parameter, the
						// organisation values fill the area list; other collections pass only the
						// first selected organisation.
						if (filterTerm.Term.DbName == "org_gui_description")
						{
							if (OrgAreaReport)
							{
								if (Report.StatCollection.HasArealistParam)
								{
									AreaParamValue = paramOutput.ToString();
									// A list longer than one character moves this term's filtering
									// into the stored procedure parameter and drops its record
									// selection part. The single space left by the overflow rule
									// has length 1, so the selection part then stays. Interval
									// terms leave the list empty and keep their condition.
									if (paramOutput.Length > 1)
									{
										paramFilter.Clear();
									}
								}
							}
							else
							{
								FilterValuesTerm filterValuesTerm = filterTerm as FilterValuesTerm;
								// Only the first selected organisation is passed on. An interval
								// term or an empty list passes none.
								if (filterValuesTerm != null && filterValuesTerm.FilterValues.Count > 0)
								{
									OrgAreaParamValue = filterValuesTerm.FilterValues[0];
								}
							}
						}

						// Sub-area values fill the area list only for collections that are not
						// organisation-area ones.
						if (filterTerm.Term.DbName == "subarea_gui_description")
						{
							if (!OrgAreaReport)
							{
								if (Report.StatCollection.HasArealistParam)
								{
									AreaParamValue = paramOutput.ToString();
									if (paramOutput.Length > 1)
									{
										paramFilter.Clear();
									}
								}
							}
						}

						// Errand values go to the errand list whenever the collection has that
						// parameter, with the same rule for dropping the selection part.
						if (filterTerm.Term.DbName == "errand_desc")
						{
							if (Report.StatCollection.HasErrandlistParam)
							{
								ErrandParamValue = paramOutput.ToString();
								if (paramOutput.Length > 1)
								{
									paramFilter.Clear();
								}
							}
						}

						if (paramFilter.Length > 0)
						{
							if (alreadyFiltered)
							{
								sb.Append(" AND ");
							}
							sb.Append(paramFilter.ToString());
							alreadyFiltered = true;
						}
					}
				}
			}
			// An empty string is assigned when no term produced a condition.
			CrystalDocument.RecordSelectionFormula = sb.ToString();

			// Formula fields are matched by their braced names, so a layout may use either the
			// long or the short name of each field.
			foreach (FormulaFieldDefinition formulaField in CrystalDocument.DataDefinition.FormulaFields)
			{
				if (formulaField.FormulaName == "{@GroupFields}")
				{
					formulaField.Text = Grouping.ToString();
				}
				else if (formulaField.FormulaName == "{@ReportPeriod}")
				{
					formulaField.Text = CrystalString(PeriodParamValue);
				}
				else if (formulaField.FormulaName == "{@ReportCollection}")
				{
					formulaField.Text = CrystalString(this.Report.StatCollection.GuiName + " ["+ this.TimeUnit.GuiName + "]");
				}
				else if (formulaField.FormulaName == "{@ReportGrouping}" || formulaField.FormulaName == "{@Grouping}")
				{
					formulaField.Text = CrystalString(GroupingTerms.ToString());
				}
				else if (formulaField.FormulaName == "{@ReportFilter}" || formulaField.FormulaName == "{@Filter}")
				{
					formulaField.Text = CrystalString(BuildFilterString(MaxFilterValues + 1));
				}
				else if (formulaField.FormulaName == "{@ReportFilterName}" || formulaField.FormulaName == "{@FilterName}")
				{
					if (this.FilterSettings != null)
					{
						// The filter name is written with a leading space and no surrounding
						// quotes, and only when filter settings exist.
						formulaField.Text = " " + this.FilterSettings.GuiName;
					}
				}
				else if (formulaField.FormulaName == "{@ReportComment}" || formulaField.FormulaName == "{@Comment}")
				{
					formulaField.Text = CrystalString(this.ReportComment);
				}
				else if (formulaField.FormulaName.Length >= 8 && formulaField.FormulaName.Substring(0, 7) == "{@Field")
				{
					Term fieldTerm = null;
					string fieldName = formulaField.Text;
					if (fieldName != null && fieldName != "")
					{
						fieldName = fieldName.Replace("\"", "");
						fieldName = fieldName.Replace("\r\n", "");
						fieldTerm = DbPort.DbCache.AllTerms.Find(t => t.DbName == fieldName);
						if (fieldTerm != null)
						{
							formulaField.Text = CrystalString(fieldTerm.GuiName);
						}
					}
				}
			}

			// The report title is set from the report's GUI name on every run.
			ReportName = Report.GuiName;
		}

		private void SetReportData()
		{
			Type dataType;

			// Both the data set and the table carry the dispatcher name that the layout's tables
			// were connected under in SetReportDataConnection.
			DataSet myDataSet = new DataSet("StatRptDispatcher");
			DataTable myDataTable = new DataTable("StatRptDispatcher");
			DataRow myDataRow;

			List<string> periodList = TimePeriod.PeriodList();
			bool isHeader = true;

			foreach (string timePeriod in periodList)
			{
				// One stored procedure call is made per period in the list, with the same
				// procedure name, area, errand and language values each time; all rows end up in
				// one table.
				CallSpMsg callProc = new CallSpMsg("StatRptDispatcherI", null, "splitFlatList");

				callProc.Params.Add(new Literal(StoredProcedure));
				callProc.Params.Add(new Literal(timePeriod));
				callProc.Params.Add(new Literal(OrgAreaParamValue));
				callProc.Params.Add(new Literal(AreaParamValue));
				callProc.Params.Add(new Literal(ErrandParamValue));
				callProc.Params.Add(new Literal(LangParamValue));
				SpChunkedResult spResult = DbPort.RunSp(callProc) as SpChunkedResult;

				int n = 0;
				foreach (MetaItem row in spResult.DataSet)
				{
					ValueList values = (ValueList)row;

					// The first row of every result is a header. Only the first header builds the
					// columns, and the headers of later periods are skipped.
					if (n == 0)
					{
						if (isHeader)
						{
							foreach (VarValue value in values)
							{
								// Header names that match a term become typed columns. A term
								// restricted to another time unit gets a string column, so the
								// positions of later values stay aligned.
								Term term = Report.StatCollection.Terms.Find(t => t.DbName == value.ToString());
								// A header without a matching term still gets a string column so
								// later positions line up, and the name is logged.
								if (term != null)
								{
									if (term.TimeUnitRestriction == null || term.TimeUnitRestriction == TimeUnit)
									{
										if (term.TermDatatype == TermDataType.Boolean)
										{
											dataType = typeof(bool);
										}
										else if (term.TermDatatype == TermDataType.Int)
										{
											dataType = typeof(int);
										}
										else if (term.TermDatatype == TermDataType.Double)
										{
											dataType = typeof(double);
										}
										else
										{
											dataType = typeof(string);
										}
										myDataTable.Columns.Add(term.DbName, dataType);
									}
									else
									{
										myDataTable.Columns.Add(term.DbName, typeof(string));
									}
								}
								else
								{
									dataType = typeof(string);
									myDataTable.Columns.Add(value.ToString(), dataType);
									LogHandler.LogError(this, "SetReportData", "Unknown term [message]", value.ToString());
								}
							}
							isHeader = false;
						}
					}
					else
					{
						// Values are placed by position, so column i holds the i-th value of the
						// row; each column's type chooses the conversion.
						myDataRow = myDataTable.NewRow();
						for (int i = 0; i < values.Count; i++)
						{
							try
							{
								if (myDataTable.Columns[i].DataType == typeof(bool))
								{
									myDataRow[i] = values[i].ToBool();
								}
								else if (myDataTable.Columns[i].DataType == typeof(int))
								{
									myDataRow[i] = values[i].ToInt();
								}
								else if (myDataTable.Columns[i].DataType == typeof(double))
								{
									myDataRow[i] = values[i].ToFloat();
								}
								else
								{
									myDataRow[i] = values[i].ToString();
								}
							}
							catch (FormatException e)
							{
								LogHandler.LogError(this, "SetReportData", "Format Exception [message, exception]", values[i].ToString(), e);
								throw e;
							}
						}
						myDataTable.Rows.Add(myDataRow);
					}
					n++;
				}
			}

			myDataSet.Tables.Add(myDataTable);

			// The whole DataSet is handed to the document in one call after all periods are read.
			CrystalDocument.SetDataSource(myDataSet);
		}

		private void SetReportDataConnection()
		{
			// Write data to file
			File.WriteAllText(SchemaFileName, DbPort.DbCache.XmlSchema);

			// The logon describes an ADO.NET (XML) source whose server is the schema file; the
			// same logon is applied to every table of the layout, so each table reads its field
			// definitions from that schema.
			DbConnectionAttributes dbConnectionAttributes = new DbConnectionAttributes();
			dbConnectionAttributes.Collection.Set("Data Source", SchemaFileName);

			//Create top-level Logoninfo using connection information
			TableLogOnInfo repTableLogonInfo = new TableLogOnInfo();
			repTableLogonInfo.ConnectionInfo.ServerName = SchemaFileName;
			repTableLogonInfo.ConnectionInfo.DatabaseName = "StatRptDispatcherXsd";
			repTableLogonInfo.ConnectionInfo.UserID = "";
			repTableLogonInfo.ConnectionInfo.Password = "";

			repTableLogonInfo.ConnectionInfo.Attributes.Collection.Clear();
			repTableLogonInfo.ConnectionInfo.Attributes.Collection.Add(new NameValuePair2(){Name = "Database DLL", Value = "crdb_adoplus.dll"});
			repTableLogonInfo.ConnectionInfo.Attributes.Collection.Add(new NameValuePair2(){Name = "QE_DatabaseName", Value = "StatRptDispatcherXsd"});
			repTableLogonInfo.ConnectionInfo.Attributes.Collection.Add(new NameValuePair2(){Name = "QE_DatabaseType", Value = "ADO.NET (XML)"});
			repTableLogonInfo.ConnectionInfo.Attributes.Collection.Add(new NameValuePair2(){Name = "QE_LogonProperties", Value = dbConnectionAttributes});
			repTableLogonInfo.ConnectionInfo.Attributes.Collection.Add(new NameValuePair2(){Name = "QE_ServerDescription", Value = SchemaFileName});
			repTableLogonInfo.ConnectionInfo.Attributes.Collection.Add(new NameValuePair2(){Name = "QE_SQLDB", Value = false});
			repTableLogonInfo.ConnectionInfo.Attributes.Collection.Add(new NameValuePair2(){Name = "SSO Enabled", Value = false});

			// Set logon info and connect
			foreach (Table table in CrystalDocument.Database.Tables)
			{
				table.ApplyLogOnInfo(repTableLogonInfo);
			}
		}

		#endregion

		#region Report formula debug

		/// <summary>
		/// This tests a formula by writing it into the first Data, Sum or Total field of the loaded
		/// layout. It needs CheckFormulaInit to have loaded a tailored report first. If the check
		/// throws, it returns false with the exception's message in CheckFormulaError.
		/// </summary>
		public bool CheckFormula(string formulaText, FormulaType formulaType)
		{
			bool status = false;

			CheckFormulaError = "";
			string fieldName;
			switch (formulaType)
			{
				case FormulaType.Total:
					fieldName = "Total1";
					break;
				case FormulaType.Sum:
					fieldName = "Sum1";
					break;
				default:
					fieldName = "Data1";
					break;
			}
			string error = "";
			// The text is rewritten to table references first, so it may use plain {term} names.
			// When the field is not in the loaded layout, the result is false with an empty error.
			FormulaFieldDefinition formulaField = SetTailoredReportFormula(fieldName, CrystalFormulaString(formulaText));
			if (formulaField != null)
			{
				try
				{
					status = formulaField.Check(ref error);
				}
				catch (Exception ex)
				{
					error = ex.Message;
				}
			}

			// CheckFormulaError is never null after this.
			CheckFormulaError = (error == null) ? "" : error;
			return status;
		}

		/// <summary>
		/// Only a tailored report is loaded, without column placement; for other reports this does
		/// nothing.
		/// </summary>
		public void CheckFormulaInit()
		{
			if (Report is TailoredReport)
				GetTailoredReportObject(false);
		}

		public string CheckFormulaError { get; set; }

		#endregion

		#region User interface logic

		/// <summary>
		/// Layout load, parameters and data must run in this order: the load sets
		/// StoredProcedureAffix and the grouping texts, and the parameter step sets the values the
		/// data step sends.
		/// </summary>
		private void InitializeDocument()
		{
			if (Report is StandardReport)
			{
				GetStandardReportObject();
			}
			else
			{
				GetTailoredReportObject(true);
			}

			SetReportParameters();
			SetReportData();
		}

		public void ExportReport()
		{
			// The control is hidden for the whole export and is not made visible again here.
			this.Visibility = Visibility.Hidden;

			if (Report != null)
			{
				if (ReportExportFile != "")
				{
					ExportOptions exportOpts = new ExportOptions();
					DiskFileDestinationOptions diskFileDestinationOpts = ExportOptions.CreateDiskFileDestinationOptions();

					switch (ReportFormat)
					{
						case ReportExportFormat.Word:
							exportOpts.ExportFormatType = ExportFormatType.WordForWindows;
							break;
						case ReportExportFormat.Html:
							exportOpts.ExportFormatType = ExportFormatType.HTML40;
							HTMLFormatOptions htmlOpts = new HTMLFormatOptions();
							htmlOpts.HTMLBaseFolderName = ReportExportDir;
							htmlOpts.HTMLFileName = ReportExportFile;
							exportOpts.ExportFormatOptions = htmlOpts;
							break;
						case ReportExportFormat.Pdf:
							exportOpts.ExportFormatType = ExportFormatType.PortableDocFormat;
							break;
						case ReportExportFormat.ExcelRecord:
							exportOpts.ExportFormatType = ExportFormatType.ExcelRecord;
							// For the Excel and XML formats wide columns and numeric formatting
							// are turned off on the report and the control before the document is
							// built, and they stay off afterwards.
							if (Report is TailoredReport)
							{
								(Report as TailoredReport).WideColumns = false;
								this.NumericFormatting = false;
							}
							break;
						case ReportExportFormat.Rtf:
							exportOpts.ExportFormatType = ExportFormatType.RichText;
							break;
						case ReportExportFormat.TabSeparated:
							exportOpts.ExportFormatType = ExportFormatType.TabSeperatedText;
							break;
						case ReportExportFormat.Text:
							exportOpts.ExportFormatType = ExportFormatType.Text;
							break;
						case ReportExportFormat.Excel:
							exportOpts.ExportFormatType = ExportFormatType.Excel;
							if (Report is TailoredReport)
							{
								(Report as TailoredReport).WideColumns = false;
								this.NumericFormatting = false;
							}
							break;
						case ReportExportFormat.ExcelWorkbook:
							exportOpts.ExportFormatType = ExportFormatType.ExcelWorkbook;
							if (Report is TailoredReport)
							{
								(Report as TailoredReport).WideColumns = false;
								this.NumericFormatting = false;
							}
							break;
						case ReportExportFormat.Xml:
							exportOpts.ExportFormatType = ExportFormatType.Xml;
							if (Report is TailoredReport)
							{
								(Report as TailoredReport).WideColumns = false;
								this.NumericFormatting = false;
							}
							break;
						default:
							exportOpts.ExportFormatType = ExportFormatType.CrystalReport;
							break;
					}

					exportOpts.ExportDestinationType = ExportDestinationType.DiskFile;
					// Directory and file name are joined by plain concatenation, so
					// ReportExportDir needs its own trailing separator.
					diskFileDestinationOpts.DiskFileName = ReportExportDir + ReportExportFile;
					exportOpts.ExportDestinationOptions = diskFileDestinationOpts;

					// The document is built only after the export options are set, because the
					// switch above changes the settings the build reads.
					InitializeDocument();
					CrystalDocument.Export(exportOpts);
				}
				else
				{
					throw new Exception("No export filename set");
				}
			}
			else
			{
				throw new Exception("No report set");
			}
		}

		/// <summary>
		/// Run report
		/// </summary>
		public bool ShowReport()
		{
			// Without a Report the document keeps whatever FileName a caller assigned, and
			// TemporaryFile is cleared so ShutDown keeps that file.
			if (Report != null)
			{
				InitializeDocument();
				TemporaryFile = true;
			}
			else
			{
				TemporaryFile = false;
			}

			// The viewer gets the document only when it has records; otherwise false is returned
			// and the viewer is left as it was.
			bool status = CrystalDocument.HasRecords;
			if (status)
			{
				crystalReportsViewer.ViewerCore.ReportSource = this.CrystalDocument;
				crystalReportsViewer.Focus();
			}
			return status;
		}

		public bool ValidateReport()
		{
			bool status = false; 

			try
			{
				foreach (FormulaFieldDefinition formulaField in CrystalDocument.DataDefinition.FormulaFields)
				{
					if (formulaField.FormulaName == "{@ReportCollection}")
					{
						status = true;
						break;
					}
				}
			}
			catch
			{
			}

			return status;
		}

		/// <summary>
		/// Matches the routed event handler signature. Both temporary files are deleted only when a
		/// FileName exists and TemporaryFile is true.
		/// </summary>
		public void ShutDown(object sender, RoutedEventArgs e)
		{
			CrystalDocument.Close();
			CrystalDocument.Dispose();
			if (FileName != null && TemporaryFile)
			{
				File.Delete(FileName);
				File.Delete(SchemaFileName);
			}
		}

		#endregion

		#region Helper functions

		private string ReportTempDir
		{
			// Builds the directory from the TEMP environment variable with a trailing backslash.
			get { return Environment.GetEnvironmentVariable("TEMP") + "\\"; }
		}

		private string ReportTempFile
		{
			get 
			{
				// The random name has its dot removed and serves as a shared base name: every read
				// yields a new .rpt path and sets SchemaFileName to the matching .xsd path.
				string tempFile = Path.GetRandomFileName();
				tempFile = tempFile.Replace(".", "");
				SchemaFileName = Path.Combine(ReportTempDir, tempFile + ".xsd");
				return Path.Combine(ReportTempDir, tempFile + ".rpt");
			}
		}

		#endregion
	}
}
#pragma warning restore
