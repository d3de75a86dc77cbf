// Stand-in for the report engine: the report document and what hangs from it (formula fields,
// groups, sections, areas, report objects, database tables). It keeps what the caller sets (title,
// formulas, section and object formats, log-on info, record selection, data source), applies the
// record selection to its data for HasRecords, the viewer and Export, and exports the selected
// rows as text to the file asked for.
//
// Its report file is XML of its own, which setting FileName reads and an export in the engine's
// own format (CrystalReport) writes; any other file fails to load:
//   <Report title="...">
//     <Table name="StatAgentDay;1" />                 the database tables
//     <Formula name="ReportCollection">text</Formula>  the formula fields
//     <Section name="GroupHeaderSection1" suppress="false" newPageAfter="false" />
//     <Area name="DetailArea1" hideForDrillDown="true" />
//     <Group field="GroupFields" />                    the groups' condition fields
//     <FieldObject name="Data11" suppress="false" alignment="RightAlign" canGrow="false" left="480" width="2280" />
//     <PictureObject name="PictureGlobal" suppress="false" />
//     <Selection>{StatAgentDay;1.agent_name} in ["anna"]</Selection>
//     <Data>the data set as its own XML with schema</Data>
//   </Report>

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using CrystalDecisions.Shared;
using CrystalDecisions.ReportAppServer.ClientDoc;

namespace CrystalDecisions.CrystalReports.Engine
{
	public class ReportDocument : IDisposable
	{
		// One list backs both the engine's formula fields and the client document's, because
		// callers find a formula through one and edit it through the other by index.
		private readonly List<FormulaFieldDefinition> formulas = new List<FormulaFieldDefinition>();
		private readonly List<Group> groups = new List<Group>();
		private readonly List<ReportObject> objects = new List<ReportObject>();
		private readonly List<Section> sections = new List<Section>();
		private readonly List<Area> areas = new List<Area>();
		private readonly List<Table> tables = new List<Table>();
		private DataSet dataSource;
		private string fileName;

		public ReportDocument()
		{
			SummaryInfo = new SummaryInfo();
			DataDefinition = new DataDefinition(formulas, groups);
			ReportDefinition = new ReportDefinition(objects, sections, areas);
			Database = new Database(tables);
			ReportClientDocument = new ClientDocument(formulas);
			RecordSelectionFormula = "";
		}

		/// <summary>
		/// Loads the report file (see the top of this file). A missing file, or one that is not
		/// such a report file, throws.
		/// </summary>
		public string FileName
		{
			get { return fileName; }
			set
			{
				XElement root = XDocument.Load(value).Root;
				if (root.Name != "Report")
					throw new InvalidDataException("Not a report file: " + value);
				SummaryInfo.ReportTitle = (string)root.Attribute("title");
				tables.Clear();
				tables.AddRange(root.Elements("Table").Select(t => new Table { Name = (string)t.Attribute("name") }));
				formulas.Clear();
				formulas.AddRange(root.Elements("Formula").Select(f => new FormulaFieldDefinition { Name = (string)f.Attribute("name"), Text = f.Value }));
				sections.Clear();
				foreach (XElement element in root.Elements("Section"))
				{
					Section section = new Section { Name = (string)element.Attribute("name") };
					section.SectionFormat.EnableSuppress = Flag(element, "suppress");
					section.SectionFormat.EnableNewPageAfter = Flag(element, "newPageAfter");
					sections.Add(section);
				}
				areas.Clear();
				foreach (XElement element in root.Elements("Area"))
				{
					Area area = new Area { Name = (string)element.Attribute("name") };
					area.AreaFormat.EnableHideForDrillDown = Flag(element, "hideForDrillDown");
					areas.Add(area);
				}
				groups.Clear();
				groups.AddRange(root.Elements("Group").Select(g => new Group { ConditionField = new FieldDefinition { Name = (string)g.Attribute("field") } }));
				objects.Clear();
				foreach (XElement element in root.Elements().Where(e => e.Name == "FieldObject" || e.Name == "PictureObject"))
				{
					ReportObject reportObject = element.Name == "FieldObject"
						? new FieldObject { Left = (int?)element.Attribute("left") ?? 0, Width = (int?)element.Attribute("width") ?? 0 }
						: (ReportObject)new PictureObject();
					reportObject.Name = (string)element.Attribute("name");
					reportObject.ObjectFormat.EnableSuppress = Flag(element, "suppress");
					reportObject.ObjectFormat.EnableCanGrow = Flag(element, "canGrow");
					reportObject.ObjectFormat.HorizontalAlignment = (Alignment)Enum.Parse(typeof(Alignment), (string)element.Attribute("alignment") ?? "DefaultAlign");
					objects.Add(reportObject);
				}
				RecordSelectionFormula = (string)root.Element("Selection") ?? "";
				dataSource = null;
				XElement data = root.Element("Data");
				if (data != null && data.HasElements)
				{
					dataSource = new DataSet();
					dataSource.ReadXml(data.Elements().First().CreateReader(), XmlReadMode.ReadSchema);
				}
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
		/// The stand-in has no database to check the tables against.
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
			get
			{
				DataSet data = SelectedData();
				return data != null && data.Tables.Cast<DataTable>().Any(t => t.Rows.Count > 0);
			}
		}

		/// <summary>
		/// The rows of the data that the record selection selects. The program writes value lists
		/// ({table;1.column} in ["a","b"]), comparisons, AND, OR and parentheses: the same filter
		/// in a DataTable's expression syntax.
		/// </summary>
		internal DataSet SelectedData()
		{
			if (dataSource == null || string.IsNullOrEmpty(RecordSelectionFormula))
				return dataSource;
			string filter = Regex.Replace(RecordSelectionFormula, @"""(?:[^""]|"""")*""|\{[^}]*\}|\bin\s*\[|\]", m =>
				m.Value.StartsWith("\"") ? "'" + m.Value.Substring(1, m.Value.Length - 2).Replace("\"\"", "\"").Replace("'", "''") + "'"
				: m.Value.StartsWith("{") ? "[" + m.Value.Substring(m.Value.LastIndexOf('.') + 1).TrimEnd('}') + "]"
				: m.Value == "]" ? ")" : " IN (", RegexOptions.IgnoreCase);
			DataSet selected = dataSource.Clone();
			foreach (DataTable table in dataSource.Tables)
			{
				foreach (DataRow row in table.Select(filter))
					selected.Tables[table.TableName].ImportRow(row);
			}
			return selected;
		}

		/// <summary>
		/// Writes to the disk file of the options: the report file (see the top of this file) for
		/// CrystalReport, with all its data and the record selection; for the other formats the
		/// selected rows, as the data set's XML for Xml and else as text, the report title and
		/// then each table as tab-separated lines, column names first.
		/// </summary>
		public void Export(ExportOptions options)
		{
			string path = ((DiskFileDestinationOptions)options.ExportDestinationOptions).DiskFileName;
			if (options.ExportFormatType == ExportFormatType.CrystalReport)
			{
				Save(path);
				return;
			}
			DataSet data = SelectedData();
			if (options.ExportFormatType == ExportFormatType.Xml && data != null)
			{
				data.WriteXml(path);
				return;
			}

			StringBuilder sb = new StringBuilder();
			sb.AppendLine(SummaryInfo.ReportTitle);
			if (data != null)
			{
				foreach (DataTable table in data.Tables)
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

		private void Save(string path)
		{
			XElement data = new XElement("Data");
			if (dataSource != null)
			{
				StringWriter writer = new StringWriter();
				dataSource.WriteXml(writer, XmlWriteMode.WriteSchema);
				data.Add(XElement.Parse(writer.ToString()));
			}
			new XElement("Report", new XAttribute("title", SummaryInfo.ReportTitle ?? ""),
				tables.Select(t => new XElement("Table", new XAttribute("name", t.Name))),
				formulas.Select(f => new XElement("Formula", new XAttribute("name", f.Name), f.Text)),
				sections.Select(s => new XElement("Section", new XAttribute("name", s.Name),
					new XAttribute("suppress", s.SectionFormat.EnableSuppress), new XAttribute("newPageAfter", s.SectionFormat.EnableNewPageAfter))),
				areas.Select(a => new XElement("Area", new XAttribute("name", a.Name), new XAttribute("hideForDrillDown", a.AreaFormat.EnableHideForDrillDown))),
				groups.Select(g => new XElement("Group", new XAttribute("field", g.ConditionField.Name))),
				objects.Select(o => new XElement(o.Kind.ToString(), new XAttribute("name", o.Name),
					new XAttribute("suppress", o.ObjectFormat.EnableSuppress), new XAttribute("alignment", o.ObjectFormat.HorizontalAlignment),
					new XAttribute("canGrow", o.ObjectFormat.EnableCanGrow),
					o is FieldObject ? new[] { new XAttribute("left", ((FieldObject)o).Left), new XAttribute("width", ((FieldObject)o).Width) } : null)),
				new XElement("Selection", RecordSelectionFormula ?? ""),
				data).Save(path);
		}

		private static bool Flag(XElement element, string name)
		{
			return (bool?)element.Attribute(name) ?? false;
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
		internal DataDefinition(List<FormulaFieldDefinition> formulas, List<Group> groups)
		{
			FormulaFields = new FormulaFieldDefinitions(formulas);
			Groups = new Groups(groups);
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
		internal Groups(List<Group> groups) : base(groups) { }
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
		internal ReportDefinition(List<ReportObject> objects, List<Section> sections, List<Area> areas)
		{
			ReportObjects = new ReportObjects(objects);
			Sections = new Sections(sections);
			Areas = new Areas(areas);
		}

		public ReportObjects ReportObjects { get; private set; }
		public Sections Sections { get; private set; }
		public Areas Areas { get; private set; }
	}

	public class ReportObjects : ReadOnlyCollection<ReportObject>
	{
		internal ReportObjects(List<ReportObject> objects) : base(objects) { }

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
		internal Sections(List<Section> sections) : base(sections) { }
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
		internal Areas(List<Area> areas) : base(areas) { }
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
		internal Database(List<Table> tables)
		{
			Tables = new Tables(tables);
		}

		public Tables Tables { get; private set; }
	}

	public class Tables : ReadOnlyCollection<Table>
	{
		internal Tables(List<Table> tables) : base(tables) { }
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
