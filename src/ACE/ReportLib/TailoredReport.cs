/*
 * Models a user-built report and moves it between three forms: a server row, an XML definition
 * element, and the object the editor changes. Definition builds the XML from the object, and
 * ReadDefinition rebuilds the object from XML by resolving every name against a DatabaseCache and
 * throwing when a name is unknown. The same element is used for saving, for Export and Import, and
 * for content comparison. Clone returns an editable copy linked to this report, and Copy returns a
 * detached new one. The database overrides run the add, change and delete procedures, stamp
 * creator and change details, and write the admin log only for global reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ACE.CGCommon;
using ACE.InformantAPI;
using ACE.ReportProtocol;

namespace ACE.ReportLib
{
    /// <summary>
    /// A report the users make on a collection: one time unit, a layout, grouping terms and
    /// formula columns. Personal or global; global ones can be published to org areas.
    /// Its definition is an XML element, the same as Export writes and the server keeps; all
    /// texts are attributes, so line breaks survive:
    /// <code>
    /// &lt;TailoredReport name="" collection="collection id" timeUnit="day" layout="layout id"
    ///     infoText="" media="call:incoming,chat:incoming" groupings="term_name,term_name"
    ///     wideColumns="false" disablePageHeader="false" disableGroupHeader="false"
    ///     disableGroupSeparator="false" disableGroupFooter="false" disableTotaling="false"
    ///     disableDrillDown="false" enableGroupPageBreak="false"&gt;
    ///   &lt;Simple name="heading" format="integer" formula="internal text" /&gt;
    ///   &lt;Complex name="heading" data="..." group="..." total="..." /&gt;
    /// &lt;/TailoredReport&gt;
    /// </code>
    /// </summary>
    public class TailoredReport : Report
    {
        public TimeUnit TimeUnit { get; set; }
        public TailoredReportLayout Layout { get; set; }
        public List<TailoredReportFormula> Formulas { get; set; }
        public List<Term> Groupings { get; set; }
        public bool Global { get; set; }
        public bool Builtin { get; set; }
        public bool WideColumns { get; set; }
        public bool DisablePageHeader { get; set; }
        public bool DisableGroupHeader { get; set; }
        public bool DisableGroupSeparator { get; set; }
        public bool DisableGroupFooter { get; set; }
        public bool DisableTotaling { get; set; }
        public bool DisableDrillDown { get; set; }
        public bool EnableGroupPageBreak { get; set; }
        public DateTime CreateTime { get; set; }
        public string CreatorAgentName { get; set; }
        public DateTime LastChangedTime { get; private set; }
        public string LastChangingAgentName { get; private set; }
        public List<OrgArea> PublishedAreas { get; set; }

        /// <summary>
        /// Starts with id 0 and an empty name; Import and Clone both build on this constructor.
        /// </summary>
        public TailoredReport()
            : base(0, "")
        {
            Formulas = new List<TailoredReportFormula>();
            Groupings = new List<Term>();
            PublishedAreas = new List<OrgArea>();
            // Both times start at now, so a report not yet saved still has values to show; AddToDb
            // sets them again once the report is saved.
            CreateTime = DateTime.Now;
            CreatorAgentName = "";
            LastChangedTime = DateTime.Now;
            LastChangingAgentName = "";
        }

        /// <summary>
        /// A row of ReportTailoredGetAll.
        /// </summary>
        public TailoredReport(KeyValueList dbRow, DatabaseCache cache)
            : base(dbRow["report_id"].ToInt(), dbRow["gui_description"].ToString())
        {
            Formulas = new List<TailoredReportFormula>();
            Groupings = new List<Term>();
            Global = dbRow["global"].ToBool();
            Builtin = dbRow["builtin"].ToBool();
            Published = dbRow["published"].ToBool();
            // AreasFromNames searches cache.ReportAccessAreas, which must be loaded before any row
            // is read.
            PublishedAreas = cache.AreasFromNames(dbRow["published_areas"].ToString());
            CreatorAgentName = dbRow["creator_agent_name"].ToString();
            // The stored times must be in the form yyyyMMdd HH:mm:ss, or ParseExact throws
            // FormatException.
            CreateTime = CGDateTime.DbDateTimeToDateTime(dbRow["create_time"].ToString());
            LastChangingAgentName = dbRow["last_changed_agent_name"].ToString();
            LastChangedTime = CGDateTime.DbDateTimeToDateTime(dbRow["last_changed_time"].ToString());
            // An unknown name in a stored definition makes Known throw a ReportException, which
            // ends this constructor and so the DatabaseCache load that called it.
            ReadDefinition(XElement.Parse(dbRow["definition"].ToString()), cache);
        }

        /// <summary>
        /// Named, on a collection, unit and layout, and every formula valid.
        /// </summary>
        public override bool Complete
        {
            get
            {
                // A report that has a name, collection, unit and layout but no formulas is not
                // Complete. ReadDefinition marks every loaded formula ValidatedOk, so reports read
                // from a row or file pass the last check.
                return !string.IsNullOrWhiteSpace(GuiName) && StatCollection != null && TimeUnit != null && Layout != null &&
                    Formulas.Count > 0 && Formulas.All(f => f.ValidatedOk);
            }
        }

        public override TimeUnit DefaultTimeUnit
        {
            // A new report has no TimeUnit until one is chosen, so this can be null.
            get { return TimeUnit; }
        }

        public override LayoutType GetLayoutType()
        {
            // The layout type is the same for every tailored report, whatever Layout holds.
            return LayoutType.StandardCrystalLayout;
        }

        /// <summary>
        /// An editable copy; saving it writes its content back over this report.
        /// </summary>
        public TailoredReport Clone()
        {
            TailoredReport clone = new TailoredReport();
            clone.CopyFields(this);
            // Original is set after CopyFields, so the copy is linked to this report and not to
            // whatever the template was linked to.
            clone.Original = this;
            return clone;
        }

        /// <summary>
        /// A new, unsaved and unpublished report with this content.
        /// </summary>
        public TailoredReport Copy()
        {
            TailoredReport copy = Clone();
            // Id 0 marks the copy as unsaved. Clearing Original removes the link that Clone set.
            // Global is kept from the source; the built-in flag and the publication are not.
            copy.Id = 0;
            copy.Original = null;
            copy.Builtin = false;
            copy.Published = false;
            copy.PublishedAreas = new List<OrgArea>();
            return copy;
        }

        /// <summary>
        /// Writes the definition to an XML file.
        /// </summary>
        public void Export(string fileName)
        {
            // XElement.Save writes the element indented, unlike the unformatted string sent to the
            // server.
            Definition().Save(fileName);
        }

        /// <summary>
        /// Reads a file Export wrote into a new, unsaved personal report. Throws when the file is
        /// no such XML or names a collection, unit, layout, term or format the server does not
        /// have.
        /// </summary>
        public static TailoredReport Import(string fileName)
        {
            XElement root = XElement.Load(fileName);
            // The root must be named exactly TailoredReport, with no XML namespace.
            if (root.Name != "TailoredReport")
                throw new ReportException("TailoredReport", "Import", "Not a tailored report: " + fileName);

            TailoredReport report = new TailoredReport();
            // The name is read here because ReadDefinition skips it. A missing name attribute
            // leaves GuiName null, and Global stays false, so an imported report is personal.
            report.GuiName = (string)root.Attribute("name");
            // Uses the session cache through DbPort.DbCache, so the cache must exist before Import
            // is called.
            report.ReadDefinition(root, DbPort.DbCache);
            return report;
        }

        protected override void CopyFields(CGObject template)
        {
            // A template that is not a TailoredReport gives null here, and after base.CopyFields
            // has run, reading report.StatCollection throws NullReferenceException.
            TailoredReport report = template as TailoredReport;
            base.CopyFields(template);

            StatCollection = report.StatCollection;
            InfoText = report.InfoText;
            // The lists are new, so adding or removing items in the copy leaves the source
            // unchanged. Formulas are cloned one by one, while terms, areas and media entries are
            // shared between the two reports.
            Media = new List<ReportMedia>(report.Media);
            Published = report.Published;
            TimeUnit = report.TimeUnit;
            Layout = report.Layout;
            Formulas = report.Formulas.Select(f => f.Clone()).ToList();
            Groupings = new List<Term>(report.Groupings);
            Global = report.Global;
            Builtin = report.Builtin;
            WideColumns = report.WideColumns;
            DisablePageHeader = report.DisablePageHeader;
            DisableGroupHeader = report.DisableGroupHeader;
            DisableGroupSeparator = report.DisableGroupSeparator;
            DisableGroupFooter = report.DisableGroupFooter;
            DisableTotaling = report.DisableTotaling;
            DisableDrillDown = report.DisableDrillDown;
            EnableGroupPageBreak = report.EnableGroupPageBreak;
            CreateTime = report.CreateTime;
            CreatorAgentName = report.CreatorAgentName;
            LastChangedTime = report.LastChangedTime;
            LastChangingAgentName = report.LastChangingAgentName;
            PublishedAreas = new List<OrgArea>(report.PublishedAreas);
        }

        /// <summary>
        /// Same name, Global and definition; times, creator and publication are left out.
        /// </summary>
        public override bool SameContent(object obj)
        {
            TailoredReport report = obj as TailoredReport;
            // Comparing the definition strings covers the name, settings, groupings, media and
            // formulas in their order: two reports that list the same groupings in a different
            // order are not the same.
            if (!base.SameContent(report))
                return false;

            return Global == report.Global && Definition().ToString() == report.Definition().ToString();
        }

        protected override void AddToDb()
        {
            // The definition is sent unformatted, and the procedure returns the new id through the
            // out parameter added below.
            CallSpMsg callSpMsg = new CallSpMsg("ReportTailoredAdd3");
            callSpMsg.Params.Add(new Literal(GuiName));
            callSpMsg.Params.Add(new Num(Global ? 1 : 0));
            callSpMsg.Params.Add(new Literal(Definition().ToString(SaveOptions.DisableFormatting)));
            // Id must be set before the admin log, which records DbName.
            callSpMsg.AddOutParam("Id", DbType.INT);

            SpResult spResult = DbPort.RunSp(callSpMsg);
            Id = spResult["Id"].ToInt();

            // Creator and times come from this client's user and clock; they are not read back
            // from the server.
            CreatorAgentName = ReportUser.CurrentUser.UserName;
            CreateTime = DateTime.Now;
            LastChangingAgentName = CreatorAgentName;
            LastChangedTime = CreateTime;

            // Personal reports are never written to the admin log.
            if (Global)
                ReportAdminLog.LogReportCreate(this);
        }

        protected override void ChangeInDb()
        {
            CallSpMsg callSpMsg = new CallSpMsg("ReportTailoredChange3");
            // Parameter order here is id, name, global flag, definition; it must match the order
            // the procedure expects.
            callSpMsg.Params.Add(new Num(Id));
            callSpMsg.Params.Add(new Literal(GuiName));
            callSpMsg.Params.Add(new Num(Global ? 1 : 0));
            callSpMsg.Params.Add(new Literal(Definition().ToString(SaveOptions.DisableFormatting)));

            DbPort.RunSp(callSpMsg);

            // Only the change fields move on; the creator and creation time stay as loaded.
            LastChangingAgentName = ReportUser.CurrentUser.UserName;
            LastChangedTime = DateTime.Now;
            if (Global)
                ReportAdminLog.LogReportModify(this);
        }

        protected override void DelInDb()
        {
            CallSpMsg callSpMsg = new CallSpMsg("ReportTailoredDel");
            callSpMsg.Params.Add(new Num(Id));

            DbPort.RunSp(callSpMsg);

            // The log call comes after the delete and receives the object with all its data still
            // set.
            if (Global)
                ReportAdminLog.LogReportDelete(this);
        }

        /// <summary>
        /// Keeps the cache sorted by GuiName after each add.
        /// </summary>
        protected override void AddToCache()
        {
            DbPort.DbCache.AllTailoredReports.Add(this);
            // Sorting after each add keeps the list in the same GuiName order that DatabaseCache
            // sets when it loads.
            DbPort.DbCache.AllTailoredReports.Sort((r1, r2) => r1.GuiName.CompareTo(r2.GuiName));
        }

        protected override void RemoveFromCache()
        {
            // The report is removed by its DbName, not by object reference.
            DbPort.DbCache.AllTailoredReports.RemoveByDBName(DbName);
        }

        private XElement Definition()
        {
            // Reports without a collection, time unit or layout are written with "" for that
            // attribute. Boolean attributes are written as "true" or "false", which the bool casts
            // in ReadDefinition read back.
            XElement root = new XElement("TailoredReport",
                new XAttribute("name", GuiName),
                new XAttribute("collection", StatCollection == null ? "" : StatCollection.DbName),
                new XAttribute("timeUnit", TimeUnit == null ? "" : TimeUnit.DbName),
                new XAttribute("layout", Layout == null ? "" : Layout.DbName),
                new XAttribute("infoText", InfoText),
                new XAttribute("media", string.Join(",", Media.Select(m => m.ToString()))),
                new XAttribute("groupings", string.Join(",", Groupings.Select(t => t.DbName))),
                new XAttribute("wideColumns", WideColumns),
                new XAttribute("disablePageHeader", DisablePageHeader),
                new XAttribute("disableGroupHeader", DisableGroupHeader),
                new XAttribute("disableGroupSeparator", DisableGroupSeparator),
                new XAttribute("disableGroupFooter", DisableGroupFooter),
                new XAttribute("disableTotaling", DisableTotaling),
                new XAttribute("disableDrillDown", DisableDrillDown),
                new XAttribute("enableGroupPageBreak", EnableGroupPageBreak));

            foreach (TailoredReportFormula formula in Formulas)
            {
                // Any formula that is not a simple one is cast to the complex type; another
                // subtype would throw InvalidCastException here.
                if (formula is TailoredReportSimpleFormula)
                {
                    TailoredReportSimpleFormula simple = (TailoredReportSimpleFormula)formula;
                    root.Add(new XElement("Simple",
                        new XAttribute("name", simple.GuiDescription),
                        new XAttribute("format", simple.FormulaFormat == null ? "" : simple.FormulaFormat.DbName),
                        new XAttribute("formula", simple.SimpleFormulaParser.InternalRepresentation)));
                }
                else
                {
                    TailoredReportComplexFormula complex = (TailoredReportComplexFormula)formula;
                    root.Add(new XElement("Complex",
                        new XAttribute("name", complex.GuiDescription),
                        new XAttribute("data", complex.DataFormula),
                        new XAttribute("group", complex.GroupFormula),
                        new XAttribute("total", complex.TotalingFormula)));
                }
            }
            return root;
        }

        /// <summary>
        /// Everything of the definition but the name; saved formulas count as valid.
        /// </summary>
        private void ReadDefinition(XElement root, DatabaseCache cache)
        {
            // Known throws for an unknown collection, so StatCollection is never null after this
            // line; the grouping terms and formulas read below depend on that.
            StatCollection = Known(cache.AllCollections.Find(c => c.DbName == (string)root.Attribute("collection")), "collection", (string)root.Attribute("collection"));
            TimeUnit = Known(DatabaseCache.TimeUnits.Get((string)root.Attribute("timeUnit")), "time unit", (string)root.Attribute("timeUnit"));
            Layout = Known(cache.AllTailoredLayouts.Find(l => l.DbName == (string)root.Attribute("layout")), "layout", (string)root.Attribute("layout"));
            // A missing attribute gives null through the string cast, so InfoText can come back
            // null.
            InfoText = (string)root.Attribute("infoText");
            Media = ReportMedia.ListFromString((string)root.Attribute("media"));
            // The bool cast throws ArgumentNullException when the attribute is missing and
            // FormatException when its text is not "true", "false", "1" or "0".
            WideColumns = (bool)root.Attribute("wideColumns");
            DisablePageHeader = (bool)root.Attribute("disablePageHeader");
            DisableGroupHeader = (bool)root.Attribute("disableGroupHeader");
            DisableGroupSeparator = (bool)root.Attribute("disableGroupSeparator");
            DisableGroupFooter = (bool)root.Attribute("disableGroupFooter");
            DisableTotaling = (bool)root.Attribute("disableTotaling");
            DisableDrillDown = (bool)root.Attribute("disableDrillDown");
            EnableGroupPageBreak = (bool)root.Attribute("enableGroupPageBreak");

            Groupings = new List<Term>();
            // Grouping names are resolved against the terms of this report's collection, not
            // against AllTerms. "a,b" gives two terms, and a missing attribute throws
            // NullReferenceException at Split.
            foreach (string name in ((string)root.Attribute("groupings")).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                Groupings.Add(Known(StatCollection.Terms.Find(t => t.DbName == name), "term", name));

            Formulas = new List<TailoredReportFormula>();
            // Every child element counts as a formula, in document order; any element not named
            // Simple is read as Complex.
            foreach (XElement element in root.Elements())
            {
                TailoredReportFormula formula;
                if (element.Name == "Simple")
                {
                    FormulaFormat format = Known(cache.AllFormulaFormats.Find(f => f.DbName == (string)element.Attribute("format")), "format", (string)element.Attribute("format"));
                    TailoredReportSimpleFormula simple = new TailoredReportSimpleFormula((string)element.Attribute("name"), StatCollection, format);
                    simple.SimpleFormulaParser.InternalRepresentation = (string)element.Attribute("formula");
                    formula = simple;
                }
                else
                {
                    formula = new TailoredReportComplexFormula((string)element.Attribute("name"), (string)element.Attribute("data"),
                        (string)element.Attribute("group"), (string)element.Attribute("total"), StatCollection);
                }
                // Loaded formulas are marked valid without being checked again, which is what lets
                // Complete accept loaded reports.
                formula.ValidatedOk = true;
                Formulas.Add(formula);
            }
        }

        /// <summary>
        /// Throws when a name of the definition is not known here.
        /// </summary>
        private static T Known<T>(T found, string what, string name) where T : class
        {
            // A layout named "X" that the cache does not have gives the message Unknown layout
            // "X".
            if (found == null)
                throw new ReportException("TailoredReport", "ReadDefinition", "Unknown " + what + " \"" + name + "\"");
            return found;
        }
    }
}
