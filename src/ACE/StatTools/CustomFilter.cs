/*
 * Builds a NamedFilter from a text file whose first line names a stored procedure and whose later
 * lines give values for that procedure's terms, matched by position. Callers set FileName, call
 * Parse, then read the static Filter and NumericTermIgnored, which each Parse call resets. Each
 * failed check throws ParseException carrying a ParseReturnStatus.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ACE.ReportLib;
using ACE.ReportEngine;
using System.IO;

namespace ACE.StatTools
{
	public static class CustomFilter
	{
		public static string FileName { get; set; }

		public static NamedFilter Filter { get; set; }

		private static List<string> ValueList { get; set; }

		private static string StoredProcedureAffix { get; set; }

		/// <summary>
		/// Drops the last two characters of the file's first line, e.g. "abcde" gives "abc"; a
		/// first line shorter than two characters makes Remove throw.
		/// </summary>
		private static string StoredProcedure { get { string sp = StoredProcedureAffix; return sp.Remove(sp.Length - 2); } }

		public static bool NumericTermIgnored { get; set; }

		static CustomFilter()
		{
			CustomFilter.ValueList = new List<string>();
		}

		public static void Parse()
		{
			NumericTermIgnored = false;
			ValueList.Clear();

			Filter = new NamedFilter();
			Filter.GuiName = Path.GetFileNameWithoutExtension(FileName);

			int counter = 1;
			StoredProcedureAffix = "";

			string[] lines = File.ReadAllLines(FileName, System.Text.Encoding.GetEncoding(1252));
			foreach (string line in lines)
			{
				// The counter only tells the first line apart from the rest; it is not a line
				// index.
				if (counter == 1)
				{
					StoredProcedureAffix = line;
					counter++;
				}
				else if (counter > 1)
				{
					ValueList.Add(line.Trim());
				}
			}
			if (StoredProcedureAffix == "")
				throw new ParseException("No stored procedure found", ParseReturnStatus.noStoredProcedure);

			bool foundSp = false;

			// The name is compared case-insensitively against the units of every cached
			// collection, and the search stops at the first match.
			foreach (StatCollection collection in DbPort.DbCache.AllCollections)
			{
				foreach (StatCollectionUnit unit in collection.Units)
				{
					if (unit.SpName.ToLower() == StoredProcedure.ToLower())
					{
						foundSp = true;
						break;
					}
				}
				if (foundSp)
					break;
			}

			if (!foundSp)
				throw new ParseException("Incorrect stored procedure", ParseReturnStatus.incorrectStoredProcedure);

			if (ValueList.Count == 0)
				throw new ParseException("No filter values", ParseReturnStatus.noFilterValues);

			LegacyStoredProc datastoredprocinfo = DbPort.ReportLegacyGetStoredProcColumns(StoredProcedure);

			counter = 0;
			// Term k takes ValueList[k]; terms past the last value line and terms whose line is
			// empty are skipped.
			foreach (Term term in datastoredprocinfo.terms)
			{
				if (counter < ValueList.Count &&  ValueList[counter] != "")
				{
					if (term.TermDatatype == TermDataType.General || term.TermDatatype == TermDataType.ParseTime)
					{
						// Values for General and ParseTime terms are dropped rather than turned
						// into filter terms, and the flag lets the caller report that.
						NumericTermIgnored = true;
					}
					else
					{
						FilterValuesTerm filterValue = new FilterValuesTerm();
						filterValue.Term = term;

						// The first and last characters are stripped, all double quotes removed
						// and the rest split on commas, so ("a","b") becomes a,b and gives the
						// values a and b; the stripped text is written back into ValueList.
						ValueList[counter] = ValueList[counter].Remove(0, 1);
						ValueList[counter] = ValueList[counter].Remove(ValueList[counter].Length - 1);

						string valueText = ValueList[counter].Replace("\"", "");
						string[] names = valueText.Split(',');
						foreach (string name in names)
							filterValue.FilterValues.Add(name);

						Filter.FilterTerms.Add(filterValue);
					}
				}
				counter++;
			}

			// Reached when every non-empty value belonged to a General or ParseTime term.
			if (Filter.FilterTerms.Count == 0)
				throw new ParseException("No filter values", ParseReturnStatus.noFilterValues);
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
			noStoredProcedure,		//2
			incorrectStoredProcedure,//3
			noFilterValues,			//4

			// The names the status texts use.
			OtherError = otherError,
			NoStoredProcedure = noStoredProcedure,
			IncorrectStoredProcedure = incorrectStoredProcedure,
			NoFilterValues = noFilterValues,
		}
	}
}
