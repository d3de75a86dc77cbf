using System.Collections.Generic;
using ACE.CGCommon;
using ACE.InformantAPI;

namespace ACE.ReportLib
{
    /// <summary>
    /// Data types of a term. Names that callers spell differently for one type share its value.
    /// </summary>
    public enum TermDataType
    {
        Boolean,
        Int,
        Double,
        String,
        General,
        ParseTime,

        FLOAT = Double,
        StringTerm = String,
        listvalue = String
    }

    public enum TermCategory
    {
        numeric,
        stringCategory,
        special
    }

    /// <summary>
    /// A column of the statistics (a row of TermGetAll): what it holds, how formulas use it and how
    /// it can be filtered.
    /// </summary>
    public class Term : CGObject
    {
        public TermDataType TermDatatype { get; private set; }
        public TermCategory TermCategory { get; private set; }
        public bool DimensionalTerm { get; private set; }
        public TimeUnit TimeUnitRestriction { get; private set; }
        public string DetailFormulaMacro { get; private set; }
        public string GroupingFormulaMacro { get; private set; }
        public string SummaryFormulaMacro { get; private set; }
        public FormulaFormat DefaultFormulaFormat { get; private set; }
        public bool CurrentConfigFiltering { get; private set; }
        public bool HistoricConfigFiltering { get; private set; }
        public bool ManualConfigFiltering { get; private set; }

        public Term(KeyValueList dbRow, DatabaseCache cache)
            : base(dbRow["term_name"].ToString(), dbRow["gui_name"].ToString())
        {
            TermDatatype = (TermDataType)System.Enum.Parse(typeof(TermDataType), dbRow["datatype"].ToString());
            TermCategory = (TermCategory)System.Enum.Parse(typeof(TermCategory), dbRow["category"].ToString());
            DimensionalTerm = dbRow["dimensional"].ToBool();
            TimeUnitRestriction = DatabaseCache.TimeUnits.Get(dbRow["time_unit_restriction"].ToString());
            DetailFormulaMacro = dbRow["detail_formula_macro"].ToString();
            GroupingFormulaMacro = dbRow["grouping_formula_macro"].ToString();
            SummaryFormulaMacro = dbRow["summary_formula_macro"].ToString();
            DefaultFormulaFormat = cache.AllFormulaFormats.Find(f => f.DbName == dbRow["default_formula_format"].ToString());
            CurrentConfigFiltering = dbRow["current_config_filtering"].ToBool();
            HistoricConfigFiltering = dbRow["historic_config_filtering"].ToBool();
            ManualConfigFiltering = dbRow["manual_config_filtering"].ToBool();
        }

        /// <summary>
        /// The .NET type of the term's values in a result table: bool, int, double, else string.
        /// </summary>
        internal System.Type ValueType
        {
            get
            {
                if (TermDatatype == TermDataType.Boolean)
                    return typeof(bool);
                if (TermDatatype == TermDataType.Int)
                    return typeof(int);
                if (TermDatatype == TermDataType.Double)
                    return typeof(double);
                return typeof(string);
            }
        }

        /// <summary>
        /// The values this term takes in the given areas: "now" those of the current configuration,
        /// "ever" also the historic ones. The area lists go to the server joined as filter value
        /// strings; the period has no part in the server's answer.
        /// </summary>
        public List<string> FilterGetValueSet(List<string> orgAreaGuiNames, List<string> subAreaGuiNames, TimePeriod timePeriod, string mode)
        {
            return DbPort.ReportFilterGetValueSet(JoinValues(orgAreaGuiNames), JoinValues(subAreaGuiNames), mode, DbName);
        }

        /// <summary>
        /// Joins the values with "~", escaping "\\" and "~" as Filter.ToValueStringOrgArea does.
        /// No list (a report without a sub area term) joins to "".
        /// </summary>
        internal static string JoinValues(List<string> values)
        {
            if (values == null)
                return "";
            List<string> escaped = new List<string>();
            foreach (string value in values)
                escaped.Add(value.Replace("\\", "\\\\").Replace("~", "\\~"));
            return string.Join("~", escaped);
        }
    }
}
