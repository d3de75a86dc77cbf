// Stand-in for the report engine: the report document and what hangs from it (formula fields,
// groups, sections, areas, report objects, database tables). It reads no report file format:
// setting FileName only checks that the file is there and keeps the path, so a loaded document has
// empty collections (a formula looked up by name is added). It keeps what the caller sets (title,
// formulas, section and object formats, log-on info, record selection, data source), answers
// HasRecords from the data it was given and exports that data as text to the file asked for.

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using CrystalDecisions.Shared;
using CrystalDecisions.ReportAppServer.ClientDoc;

namespace CrystalDecisions.CrystalReports.Engine
{
	public class ReportDocument : IDisposable
	{
		// One list backs both the engine's formula fields and the client document's, because
		// callers find a formula through one and edit it through the other by index.
		private readonly List<FormulaFieldDefinition> formulas = new List<FormulaFieldDefinition>();
		private DataSet dataSource;
		private string fileName;

		public ReportDocument()
		{
			SummaryInfo = new SummaryInfo();
			DataDefinition = new DataDefinition(formulas);
			ReportDefinition = new ReportDefinition();
			Database = new Database();
			ReportClientDocument = new ClientDocument(formulas);
			RecordSelectionFormula = "";
		}

		/// <summary>
		/// Loads the layout. A missing file throws; any other file is taken as a layout whose
		/// contents are not read.
		/// </summary>
		public string FileName
		{
			get { return fileName; }
			set
			{
				if (!File.Exists(value))
					throw new FileNotFoundException("Report file not found", value);
				fileName = value;
			}
		}

		public SummaryInfo SummaryInfo { get; private set; }
		public DataDefinition DataDefinition { get; private set; }
		public ReportDefinition ReportDefinition { get; private set; }
		public Database Database { get; private set; }
		public ISCDReportClientDocument ReportClientDocument { get; private set; }
		public string RecordSelectionFormula { get; set; }

		/// <summary>
		/// The layout names no tables here, so there is nothing to check against the schema.
		/// </summary>
		public void VerifyDatabase()
		{
		}

		/// <summary>
		/// Drops the data the document holds; it is given new data with SetDataSource.
		/// </summary>
		public void Refresh()
		{
			dataSource = null;
		}

		public void SetDataSource(DataSet dataSet)
		{
			dataSource = dataSet;
		}

		public bool HasRecords
		{
			get { return dataSource != null && dataSource.Tables.Cast<DataTable>().Any(t => t.Rows.Count > 0); }
		}

		/// <summary>
		/// Writes the data to the disk file of the options: as the data set's XML for Xml, and for
		/// every other format as text, the report title and then each table as tab-separated
		/// lines, column names first.
		/// </summary>
		public void Export(ExportOptions options)
		{
			string path = ((DiskFileDestinationOptions)options.ExportDestinationOptions).DiskFileName;
			if (options.ExportFormatType == ExportFormatType.Xml && dataSource != null)
			{
				dataSource.WriteXml(path);
				return;
			}

			StringBuilder sb = new StringBuilder();
			sb.AppendLine(SummaryInfo.ReportTitle);
			if (dataSource != null)
			{
				foreach (DataTable table in dataSource.Tables)
				{
					sb.AppendLine(string.Join("\t", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
					foreach (DataRow row in table.Rows)
					{
						sb.AppendLine(string.Join("\t", row.ItemArray));
					}
				}
			}
			File.WriteAllText(path, sb.ToString());
		}

		public void Close()
		{
			dataSource = null;
		}

		public void Dispose()
		{
			Close();
		}
	}

	public class SummaryInfo
	{
		public string ReportTitle { get; set; }
	}

	public class DataDefinition
	{
		internal DataDefinition(List<FormulaFieldDefinition> formulas)
		{
			FormulaFields = new FormulaFieldDefinitions(formulas);
			Groups = new Groups();
		}

		public FormulaFieldDefinitions FormulaFields { get; private set; }
		public Groups Groups { get; private set; }
	}

	public class FormulaFieldDefinitions : ReadOnlyCollection<FormulaFieldDefinition>
	{
		internal FormulaFieldDefinitions(List<FormulaFieldDefinition> formulas) : base(formulas) { }
	}

	public class FormulaFieldDefinition
	{
		public string Name { get; internal set; }
		public string FormulaName { get { return "{@" + Name + "}"; } }
		public string Text { get; set; }

		/// <summary>
		/// The stand-in has no formula language to check against: it accepts the text.
		/// </summary>
		public bool Check(ref string error)
		{
			error = "";
			return true;
		}
	}

	public class Groups : ReadOnlyCollection<Group>
	{
		internal Groups() : base(new List<Group>()) { }
	}

	public class Group
	{
		public FieldDefinition ConditionField { get; internal set; }
	}

	public class FieldDefinition
	{
		public string Name { get; internal set; }
	}

	public class ReportDefinition
	{
		internal ReportDefinition()
		{
			ReportObjects = new ReportObjects();
			Sections = new Sections();
			Areas = new Areas();
		}

		public ReportObjects ReportObjects { get; private set; }
		public Sections Sections { get; private set; }
		public Areas Areas { get; private set; }
	}

	public class ReportObjects : ReadOnlyCollection<ReportObject>
	{
		internal ReportObjects() : base(new List<ReportObject>()) { }

		/// <summary>
		/// The object of that name, or null.
		/// </summary>
		public ReportObject this[string name]
		{
			get { return this.FirstOrDefault(o => o.Name == name); }
		}
	}

	public class ReportObject
	{
		internal ReportObject(ReportObjectKind kind)
		{
			Kind = kind;
			ObjectFormat = new ObjectFormat();
		}

		public string Name { get; internal set; }
		public ReportObjectKind Kind { get; private set; }
		public ObjectFormat ObjectFormat { get; private set; }
	}

	public class FieldObject : ReportObject
	{
		internal FieldObject() : base(ReportObjectKind.FieldObject) { }

		public int Left { get; set; }
		public int Width { get; set; }
	}

	public class PictureObject : ReportObject
	{
		internal PictureObject() : base(ReportObjectKind.PictureObject) { }
	}

	public class ObjectFormat
	{
		public bool EnableSuppress { get; set; }
		public Alignment HorizontalAlignment { get; set; }
		public bool EnableCanGrow { get; set; }
	}

	public class Sections : ReadOnlyCollection<Section>
	{
		internal Sections() : base(new List<Section>()) { }
	}

	public class Section
	{
		internal Section()
		{
			SectionFormat = new SectionFormat();
		}

		public string Name { get; internal set; }
		public SectionFormat SectionFormat { get; private set; }
	}

	public class SectionFormat
	{
		public bool EnableSuppress { get; set; }
		public bool EnableNewPageAfter { get; set; }
	}

	public class Areas : ReadOnlyCollection<Area>
	{
		internal Areas() : base(new List<Area>()) { }
	}

	public class Area
	{
		internal Area()
		{
			AreaFormat = new AreaFormat();
		}

		public string Name { get; internal set; }
		public AreaFormat AreaFormat { get; private set; }
	}

	public class AreaFormat
	{
		public bool EnableHideForDrillDown { get; set; }
	}

	public class Database
	{
		internal Database()
		{
			Tables = new Tables();
		}

		public Tables Tables { get; private set; }
	}

	public class Tables : ReadOnlyCollection<Table>
	{
		internal Tables() : base(new List<Table>()) { }
	}

	public class Table
	{
		public string Name { get; internal set; }
		internal TableLogOnInfo LogOnInfo { get; private set; }

		public void ApplyLogOnInfo(TableLogOnInfo logOnInfo)
		{
			LogOnInfo = logOnInfo;
		}
	}
}
