/*
 * Loads a Crystal Reports file and turns it into a TailoredReport: section and area flags become
 * the report's display switches, formula fields are sorted by name into heading, detail, grouping
 * and totaling lists, and the first table's stored procedure picks the stat collection whose terms
 * those formulas must use. Callers set FileName and UserName, call Parse, and then read Report,
 * CrystalDocument or ReportTitle, all static state shared by every caller. Each failed check
 * throws ParseException with a ParseReturnStatus.
 */
using System;
using System.Collections.Generic;
using CrystalDecisions.CrystalReports.Engine;
using ACE.ReportLib;
using ACE.ReportEngine;
using System.IO;

namespace ACE.StatTools
{
	public static class CustomReport
	{
		public static ReportDocument CrystalDocument { get; set; }
		public static TailoredReport Report { get; set; }
		public static string FileName { get; set; }

		/// <summary>
		/// Reads from the loaded document, so it fails until Parse has set CrystalDocument.
		/// </summary>
		public static string ReportTitle { get { return CrystalDocument.SummaryInfo.ReportTitle; } }
		public static string UserName { get; set; }

		private static List<CustomFormula> HeaderList { get; set; }
		private static List<CustomFormula> DetailList { get; set; }
		private static List<CustomFormula> GroupingList { get; set; }
		private static List<CustomFormula> TotalingList { get; set; }
		private static List<CustomFormula> FieldList { get; set; }
		private static List<CustomFormula> FormulaList { get; set; }
		private static List<CustomFormula> GroupFieldsList { get; set; }

		/// <summary>
		/// Both names come from the document's first table: StoredProcedure drops its last two
		/// characters, and StoredProcedureAffix lower-cases it and adds a dot; e.g. a table named
		/// "Abcd" gives "Ab" and "abcd.".
		/// </summary>
		private static string StoredProcedure { get { string sp = CrystalDocument.Database.Tables[0].Name; return sp.Remove(sp.Length - 2); } }
		private static string StoredProcedureAffix { get { return CrystalDocument.Database.Tables[0].Name.ToLower() + "."; } }

		static CustomReport()
		{
			CustomReport.HeaderList = new List<CustomFormula>();
			CustomReport.DetailList = new List<CustomFormula>();
			CustomReport.GroupingList = new List<CustomFormula>();
			CustomReport.TotalingList = new List<CustomFormula>();
			CustomReport.FieldList = new List<CustomFormula>();
			CustomReport.FormulaList = new List<CustomFormula>();
			CustomReport.GroupFieldsList = new List<CustomFormula>();
		}

		public static void Parse()
		{
			HeaderList.Clear();
			DetailList.Clear();
			GroupingList.Clear();
			TotalingList.Clear();
			FieldList.Clear();
			FormulaList.Clear();
			GroupFieldsList.Clear();

			// Report and all lists are reset before any check, so after a ParseException they hold
			// whatever was built up to that point.
			Report = new TailoredReport();

			if (FileName == null)
				throw new ParseException("No filename supplied", ParseReturnStatus.noFileNameSet);

			// The previous parse's document is released before the next one is loaded.
			if (CrystalDocument != null)
			{
				CrystalDocument.Close();
				CrystalDocument.Dispose();
			}
			CrystalDocument = new ReportDocument();
			// Any failure while loading is reported as notAReport; CrystalDocument then stays set
			// to the new, unloaded document.
			try
			{
				CrystalDocument.FileName = FileName;
			}
			catch (Exception) 
			{
				throw new ParseException("Not a valid Crystal Reports file", ParseReturnStatus.notAReport);
			}

			Report.Builtin = false;
			Report.CreateTime = DateTime.Now;
			Report.CreatorAgentName = UserName; 
			Report.Global = false;
			Report.GuiName = Path.GetFileNameWithoutExtension(FileName);
			Report.InfoText = "";
			// Find returns null when no cached layout has type ReportNo and subtype A4L, and
			// Layout is then left null.
			Report.Layout = DbPort.DbCache.AllTailoredLayouts.Find(l => (l.LayoutType == LayoutType.ReportNo) && (l.LayoutSubType == "A4L"));
			Report.Published = false;
			Report.WideColumns = false;

			bool hasGroupingField = false;

			Report.DisablePageHeader = false;

			// Only these four section names are read; a report lacking one leaves the matching
			// flag untouched here.
			foreach (Section section in CrystalDocument.ReportDefinition.Sections)
			{
				if (section.Name == "GroupHeaderSection1")
				{
					Report.DisableGroupHeader = section.SectionFormat.EnableSuppress;
				}
				else if (section.Name == "GroupFooterSection1")
				{
					Report.DisableGroupSeparator = section.SectionFormat.EnableSuppress;
				}
				else if (section.Name == "GroupFooterSection2")
				{
					Report.DisableGroupFooter = section.SectionFormat.EnableSuppress;
					Report.EnableGroupPageBreak = section.SectionFormat.EnableNewPageAfter;
				}
				else if (section.Name == "ReportFooterSection1")
				{
					Report.DisableTotaling = section.SectionFormat.EnableSuppress;
				}
			}
			foreach (Area area in CrystalDocument.ReportDefinition.Areas)
			{
				if (area.Name == "DetailArea1")
				{
					// Drill-down is disabled when the detail area is not hidden for drill-down.
					Report.DisableDrillDown = !area.AreaFormat.EnableHideForDrillDown;
					break;
				}
			}

			// Only the first group not based on the GroupFields formula is taken, as a single
			// grouping field; it also makes the GroupFields formula below be ignored.
			foreach (Group group in CrystalDocument.DataDefinition.Groups)
			{
				if (group.ConditionField.Name != "GroupFields")
				{
					hasGroupingField = true;
					CustomFormula formula = new CustomFormula();
					formula.FormulaName = "";
					formula.FormulaText = group.ConditionField.Name;
					GroupFieldsList.Add(formula);
					break;
				}
			}

			// Names are sorted by prefix, with GroupFields checked first; the length limits keep
			// Substring in range and allow one or two characters after the prefix, so Heading1 and
			// Heading12 match but Heading123 falls through to FormulaList.
			foreach (FormulaFieldDefinition formulaDefinition in CrystalDocument.DataDefinition.FormulaFields)
			{
				CustomFormula formula = new CustomFormula();
				formula.FormulaName = formulaDefinition.Name;
				formula.FormulaText = formulaDefinition.Text;
				if (formula.FormulaText == null)
					formula.FormulaText = "";

				if ((formula.FormulaName.Length == 11) && (formula.FormulaName.Substring(0, 11) == "GroupFields"))
				{
					if (GroupFieldsList.Count == 0)
					{
						// With table "T": totext({T.a}) + space(1) + totext({T.b}) is lower-cased,
						// loses "{t." and "}", splits on '+' into totext(a), space(1) and
						// totext(b), loses "totext(" and surrounding spaces, skips space(1), and
						// drops the last character of each rest, leaving a and b.
						string strGroupFields = formula.FormulaText.ToLower();
						strGroupFields = strGroupFields.Replace("{" + StoredProcedureAffix, "");
						strGroupFields = strGroupFields.Replace("}", "");
						string[] strParts = strGroupFields.Split('+');
						foreach (string strPart in strParts)
						{
							CustomFormula subFormula = new CustomFormula();
							subFormula.FormulaName = "";
							subFormula.FormulaText = strPart.Replace("totext(", "");
							subFormula.FormulaText = subFormula.FormulaText.TrimStart();
							subFormula.FormulaText = subFormula.FormulaText.TrimEnd();
							if (subFormula.FormulaText != "space(1)")
							{
								subFormula.FormulaText = subFormula.FormulaText.Remove(subFormula.FormulaText.Length - 1);
								GroupFieldsList.Add(subFormula);
							}
						}
					}
				}
				else if ((formula.FormulaName.Length >= 8) && (formula.FormulaName.Length <= 9) && (formula.FormulaName.Substring(0, 7) == "Heading"))
				{
					// Quotes are removed so the heading is plain text; an empty heading later
					// marks its slot as unused.
					formula.FormulaText = formula.FormulaText.Replace("\"", "");
					HeaderList.Add(formula);
				}
				else if ((formula.FormulaName.Length >= 5) && (formula.FormulaName.Length <= 6) && (formula.FormulaName.Substring(0, 4) == "Data"))
				{
					// Lower-casing the text first lets the lower-cased affix match, so field
					// references lose their table prefix.
					formula.FormulaText = formula.FormulaText.ToLower().Replace(StoredProcedureAffix, "");
					DetailList.Add(formula);
				}
				else if ((formula.FormulaName.Length >= 4) && (formula.FormulaName.Length <= 5) && (formula.FormulaName.Substring(0, 3) == "Sum"))
				{
					formula.FormulaText = formula.FormulaText.ToLower().Replace(StoredProcedureAffix, "");
					GroupingList.Add(formula);
				}
				else if ((formula.FormulaName.Length >= 6) && (formula.FormulaName.Length <= 7) && (formula.FormulaName.Substring(0, 5) == "Total"))
				{
					formula.FormulaText = formula.FormulaText.ToLower().Replace(StoredProcedureAffix, "");
					TotalingList.Add(formula);
				}
				else if ((formula.FormulaName.Length >= 6) && (formula.FormulaName.Substring(0, 5) == "Field"))
				{
					FieldList.Add(formula);
				}
				else
				{
					FormulaList.Add(formula);
				}
			}

			if (HeaderList.Count == 0)
				throw new ParseException("Not a customized report", ParseReturnStatus.notACustomReport);

			Report.StatCollection = null;
			// The first collection with a unit for the stored procedure wins; its media and that
			// unit's time unit are copied into the report.
			foreach (StatCollection collection in DbPort.DbCache.AllCollections)
			{
				foreach (StatCollectionUnit unit in collection.Units)
				{
					if (unit.SpName.ToLower() == StoredProcedure.ToLower())
					{
						Report.StatCollection = collection;
						Report.Media = collection.Media;
						Report.TimeUnit = unit.TimeUnit;
						break;
					}
				}
				if (Report.StatCollection != null)
					break;
			}
			if (Report.StatCollection == null)
				throw new ParseException("Not a valid stat collection", ParseReturnStatus.incorrectStatCollection);

			// Each grouping name must equal a term's DbName exactly, case included, or parsing
			// stops with incorrectGrouping.
			foreach (CustomFormula curFormula in GroupFieldsList)
			{
				Term foundTerm = Report.StatCollection.Terms.Find(t => t.DbName == curFormula.FormulaText);

				if (foundTerm != null)
				{
					Report.Groupings.Add(foundTerm);
				}
				else
				{
					throw new ParseException("Not a valid group expression", ParseReturnStatus.incorrectGrouping);
				}
			}

			bool validFormulas = false;

			// The four lists are read in parallel by index, so entry i of each must describe the
			// same column, and DetailList, GroupingList and TotalingList need at least as many
			// entries as HeaderList or indexing throws.
			for (int i = 0; i < HeaderList.Count; i++)
			{
				if (HeaderList[i].FormulaText != "")
				{
					// Groupings[0] exists here because the single grouping name was resolved to a
					// term above; its DbName in the Sum formula becomes @groupfields.
					if (hasGroupingField)
					{
						GroupingList[i].FormulaText = GroupingList[i].FormulaText.Replace(Report.Groupings[0].DbName, "@groupfields");
					}

					TailoredReportComplexFormula tailoredReportFormula = new TailoredReportComplexFormula(HeaderList[i].FormulaText, DetailList[i].FormulaText,
																								   GroupingList[i].FormulaText, TotalingList[i].FormulaText,
																								   Report.StatCollection);

					// One column whose data, group or totaling formula has an invalid term stops
					// the whole parse.
					if (tailoredReportFormula.tokenizedDataFormula.HasInvalidTerm || tailoredReportFormula.tokenizedGroupFormula.HasInvalidTerm ||
						tailoredReportFormula.tokenizedTotalingFormula.HasInvalidTerm)
					{
						throw new ParseException("Formula contains invalid term(s)", ParseReturnStatus.incorrectTerm);
					}

					Report.Formulas.Add(tailoredReportFormula);
					validFormulas = true;
				}
			}

			if (!validFormulas)
				throw new ParseException("No valid formulas", ParseReturnStatus.incorrectFormulas);
		}

		public class ParseException : Exception
		{
			public ParseException(string infoString, ParseReturnStatus ret)
				: base(ret.ToString())
			{
				InfoString = infoString;
				ReturnStatus = ret;
			}
			public string InfoString { get; set; }
			public ParseReturnStatus ReturnStatus { get; set; }
		}

		public enum ParseReturnStatus
		{
			ok,						//0
			otherError,				//1
			noFileNameSet,			//2
			notAReport,				//3
			notACustomReport,		//4
			incorrectStatCollection,//5
			incorrectFormulas,      //6
			incorrectGrouping,		//7
			incorrectTerm,			//8

			// The names the status texts use.
			OtherError = otherError,
			NoFileNameSet = noFileNameSet,
			NotAReport = notAReport,
			NotACustomReport = notACustomReport,
			IncorrectStatCollection = incorrectStatCollection,
			IncorrectFormulas = incorrectFormulas,
			IncorrectGrouping = incorrectGrouping,
			IncorrectTerm = incorrectTerm
		}

	}
}
