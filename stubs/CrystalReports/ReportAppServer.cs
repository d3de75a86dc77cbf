// Stand-in for the report engine's client document: its data definition finds formula fields by
// name. It shares the formula list of the report document it belongs to, so an index found here
// is the same formula in the document's DataDefinition.FormulaFields.

using System;
using System.Collections.Generic;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.ReportAppServer.Controllers;

namespace CrystalDecisions.ReportAppServer.ClientDoc
{
	public interface ISCDReportClientDocument
	{
		DataDefController DataDefController { get; }
	}

	internal class ClientDocument : ISCDReportClientDocument
	{
		internal ClientDocument(List<FormulaFieldDefinition> formulas)
		{
			DataDefController = new DataDefController(formulas);
		}

		public DataDefController DataDefController { get; private set; }
	}
}

namespace CrystalDecisions.ReportAppServer.Controllers
{
	public class DataDefController
	{
		internal DataDefController(List<FormulaFieldDefinition> formulas)
		{
			DataDefinition = new DataDefModel.DataDefinition(formulas);
		}

		public DataDefModel.DataDefinition DataDefinition { get; private set; }
	}
}

namespace CrystalDecisions.ReportAppServer.DataDefModel
{
	public enum CrFieldDisplayNameTypeEnum
	{
		crFieldDisplayNameFormula
	}

	public enum CeLocale
	{
		ceLocaleUserDefault
	}

	public class DataDefinition
	{
		internal DataDefinition(List<FormulaFieldDefinition> formulas)
		{
			FormulaFields = new Fields(formulas);
		}

		public Fields FormulaFields { get; private set; }
	}

	public class Fields
	{
		private readonly List<FormulaFieldDefinition> formulas;

		internal Fields(List<FormulaFieldDefinition> formulas)
		{
			this.formulas = formulas;
		}

		/// <summary>
		/// The index of the formula whose name, bare or as {@name}, is the given one (ignoring
		/// case); -1 when the document has none.
		/// </summary>
		public int Find(string name, CrFieldDisplayNameTypeEnum displayNameType, CeLocale locale)
		{
			return formulas.FindIndex(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase) ||
				string.Equals(f.FormulaName, name, StringComparison.OrdinalIgnoreCase));
		}
	}
}
