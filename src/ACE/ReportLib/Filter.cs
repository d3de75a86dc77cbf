/*
 * Models report filters as ordered lists of filter terms and converts them to and from the
 * delimited strings stored in the database. Filter holds the term list, deep-copies and compares
 * it, reorders it, and writes value terms and interval terms into two separate strings that
 * AddTermsFromStrings reads back. ScheduledFilter adds nothing to that. NamedFilter adds
 * descriptive fields, builds itself from a database row, and saves, changes or deletes itself
 * through stored procedure calls; it logs global filters through ReportAdminLog and keeps the
 * shared filter cache sorted. FilterTerm is the base of each term and carries a Term reference
 * that is compared with ==.
 */
using ACE.CGCommon;
using ACE.InformantAPI;
using ACE.ReportProtocol;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ACE.ReportLib
{
    /// <summary>
    /// Base for all filters; the order of the term list matters, since SameContent compares terms
    /// position by position and Sort sets a fixed order.
    /// </summary>
    public abstract class Filter : ACE.CGCommon.CGObject
    {
        public List<FilterTerm> FilterTerms { get; set; }

        public Filter()
            : base("", "")
        {
            // Each constructor starts with an empty, non-null list, so a new filter can be
            // serialised or compared before any term is added.
            FilterTerms = new List<FilterTerm>();
        }

        public Filter(Int32 id, string guiDescription)
            : base(id, guiDescription)
        {
            FilterTerms = new List<FilterTerm>();
        }

        public abstract Filter Clone();

        /// <summary>
        /// Expects a Filter template. Each term is replaced by its own Clone result in a fresh
        /// list, so adding or removing terms on the copy leaves the template's list unchanged.
        /// </summary>
        protected override void CopyFields(CGObject template)
        {
            Filter templateFilter = template as Filter;
            base.CopyFields(template);

            FilterTerms = new List<FilterTerm>();
            foreach (FilterTerm filterTerm in templateFilter.FilterTerms)
            {
                FilterTerms.Add(filterTerm.Clone());
            }
        }

        /// <summary>
        /// Terms are compared in list order, so two filters holding the same terms in different
        /// positions are not the same content. Example: [a, b] against [b, a] fails at index 0.
        /// </summary>
        public override bool SameContent(object obj)
        {
            Filter filter = obj as Filter;
            if (!base.SameContent(filter))
                return false;

            if (FilterTerms.Count() != filter.FilterTerms.Count())
                return false;

            for (int i = 0; i < FilterTerms.Count(); i++)
            {
                if (!FilterTerm.SameContent(FilterTerms[i], filter.FilterTerms[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Reorders the terms into four groups: the first org_gui_description term, then the first
        /// subarea_gui_description term, then the remaining dimensional terms, and last the
        /// non-dimensional terms. Each group keeps its current relative order. A second dimensional
        /// term with either of those two names is not carried over, because the name check in the
        /// dimensional loop skips it. Example: [cost (non-dimensional), sub, x (dimensional), org]
        /// becomes [org, sub, x, cost].
        /// </summary>
        public void Sort()
        {
            List<FilterTerm> sortedFilterTerms = new List<FilterTerm>();

            FilterTerm ft = FilterTerms.Find(fte => fte.Term.DbName == "org_gui_description");
            if (ft != null)
                sortedFilterTerms.Add(ft);
            ft = FilterTerms.Find(fte => fte.Term.DbName == "subarea_gui_description");
            if (ft != null)
                sortedFilterTerms.Add(ft);

            foreach (FilterTerm fte in FilterTerms)
            {
                if (fte.Term.DbName != "org_gui_description" &&
                    fte.Term.DbName != "subarea_gui_description" &&
                    fte.Term.DimensionalTerm)
                    sortedFilterTerms.Add(fte);
            }
            foreach (FilterTerm fte in FilterTerms)
            {
                if (!fte.Term.DimensionalTerm)
                    sortedFilterTerms.Add(fte);
            }

            // The list is replaced rather than edited in place, so a reference to the old list
            // taken before Sort keeps the old order.
            FilterTerms = sortedFilterTerms;
        }

        /// <summary>
        /// Builds the value string that AddTermsFromStrings reads back. Each FilterValuesTerm
        /// becomes its DbName followed by ';' and each value, and terms are joined by '~'; other
        /// term kinds are skipped. A term without values gives just its name, and the DbName itself
        /// is written unescaped.
        /// </summary>
        public string ToValueString()
        {
            StringBuilder valueStringBuilder = new StringBuilder();
            // Counts written value terms only, so the '~' separator never leads the string, even
            // when interval terms come first in the list.
            int i = 0;

            foreach (FilterTerm term in FilterTerms)
            {
                if (term is FilterValuesTerm)
                {
                    FilterValuesTerm valueTerm = term as FilterValuesTerm;
                    if (i > 0)
                        valueStringBuilder.Append("~");

                    valueStringBuilder.Append(valueTerm.Term.DbName);
                    foreach (string value in valueTerm.FilterValues)
                    {
                        StringBuilder validValue = new StringBuilder(value);
                        // Backslashes are doubled before '~' and ';' are escaped, so the
                        // backslashes added by those later steps are not doubled again. Example:
                        // value a;b\c becomes a\;b\\c, and a term x with values a;b\c and y is
                        // written as x;a\;b\\c;y.
                        validValue.Replace("\\", "\\\\");
                        validValue.Replace("~", "\\~");
                        validValue.Replace(";", "\\;");
                        valueStringBuilder.Append(";");
                        valueStringBuilder.Append(validValue.ToString());
                    }

                    i++;
                }
            }

            return valueStringBuilder.ToString();
        }

        /// <summary>
        /// Writes only the values of org_gui_description terms, joined by '~' with no name prefix,
        /// so the values of several such terms run together in one list. '~' and backslash are
        /// escaped here, but ';' is not. Example: values N and A~B give N~A\~B.
        /// </summary>
        public string ToValueStringOrgArea()
        {
            StringBuilder valueStringBuilder = new StringBuilder();
            // Counts values, not terms, so the separator falls between every pair of values.
            int i = 0;

            foreach (FilterTerm term in FilterTerms)
            {
                if (term is FilterValuesTerm)
                {
                    FilterValuesTerm valueTerm = term as FilterValuesTerm;
                    if (valueTerm.Term.DbName == "org_gui_description")
                    {
                        foreach (string value in valueTerm.FilterValues)
                        {
                            StringBuilder validValue = new StringBuilder(value);
                            validValue.Replace("\\", "\\\\");
                            validValue.Replace("~", "\\~");
                            if (i > 0)
                                valueStringBuilder.Append("~");

                            valueStringBuilder.Append(validValue.ToString());
                            i++;
                        }
                    }
                }
            }

            return valueStringBuilder.ToString();
        }

        /// <summary>
        /// Writes each FilterIntervalTerm as four '~'-separated fields: DbName, 1 or 0 for Include,
        /// the lower value and the upper value. Terms are joined by the same '~', which gives one
        /// flat list whose length is a multiple of four. Nothing is escaped here. Example: x
        /// included from 10 to 20 and y excluded from a to b give x~1~10~20~y~0~a~b.
        /// </summary>
        public string ToIntervalString()
        {
            string delimiter = "~";
            StringBuilder intervalStringBuilder = new StringBuilder();
            int i = 0;

            foreach (FilterTerm term in FilterTerms)
            {
                if (term is FilterIntervalTerm)
                {
                    FilterIntervalTerm intervalTerm = term as FilterIntervalTerm;
                    int include = intervalTerm.Include ? 1 : 0;
                    if (i > 0)
                        intervalStringBuilder.Append(delimiter);

                    intervalStringBuilder.Append(intervalTerm.Term.DbName);
                    intervalStringBuilder.Append(delimiter);
                    intervalStringBuilder.Append(include.ToString());
                    intervalStringBuilder.Append(delimiter);
                    intervalStringBuilder.Append(intervalTerm.LowerValue);
                    intervalStringBuilder.Append(delimiter);
                    intervalStringBuilder.Append(intervalTerm.UpperValue);

                    i++;
                }
            }

            return intervalStringBuilder.ToString();
        }

        /// <summary>
        /// The inverse of ToValueString and ToIntervalString: adds the value terms, then the
        /// interval terms, that the strings hold. Names are looked up in terms; a name that is no
        /// term there is left out.
        /// </summary>
        internal void AddTermsFromStrings(string valueString, string intervalString, List<Term> terms)
        {
            // Appends to the current terms rather than replacing them. Each '~' part of the value
            // string is split again at unescaped ';'. Part 0 is matched against DbName exactly as
            // written, and the remaining parts are unescaped into the values.
            foreach (string termString in SplitEscaped(valueString, '~'))
            {
                List<string> parts = SplitEscaped(termString, ';');
                FilterValuesTerm valuesTerm = new FilterValuesTerm();
                // Only the first term with that DbName is used.
                valuesTerm.Term = terms.Find(t => t.DbName == parts[0]);
                for (int i = 1; i < parts.Count; i++)
                    valuesTerm.FilterValues.Add(Unescape(parts[i]));
                if (valuesTerm.Term != null)
                    FilterTerms.Add(valuesTerm);
            }

            // The interval string is split with a plain Split, since ToIntervalString writes no
            // escapes. An empty string gives one empty field and so no terms. Fields past the last
            // full group of four are ignored, so 9 fields give two terms.
            string[] fields = intervalString.Split('~');
            for (int i = 0; i + 3 < fields.Length; i += 4)
            {
                FilterIntervalTerm intervalTerm = new FilterIntervalTerm();
                intervalTerm.Term = terms.Find(t => t.DbName == fields[i]);
                // Any field other than "1" reads as not included.
                intervalTerm.Include = fields[i + 1] == "1";
                intervalTerm.LowerValue = fields[i + 2];
                intervalTerm.UpperValue = fields[i + 3];
                if (intervalTerm.Term != null)
                    FilterTerms.Add(intervalTerm);
            }
        }

        /// <summary>
        /// Splits at the separators that no backslash escapes; the parts keep their escapes. An
        /// empty text gives no parts.
        /// </summary>
        private static List<string> SplitEscaped(string text, char separator)
        {
            List<string> parts = new List<string>();
            // Checked first so that an empty text yields no parts; the loop below would otherwise
            // give one empty part.
            if (text == "")
                return parts;

            StringBuilder part = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                // A backslash followed by another character keeps both and skips past the second,
                // so an escaped separator stays inside the part. A lone trailing backslash is kept
                // as an ordinary character. Example: a\;b;c split at ';' gives a\;b and c.
                if (text[i] == '\\' && i + 1 < text.Length)
                {
                    part.Append(text[i]).Append(text[i + 1]);
                    i++;
                }
                else if (text[i] == separator)
                {
                    parts.Add(part.ToString());
                    part.Clear();
                }
                else
                    part.Append(text[i]);
            }
            // The last part is added after the loop, so a trailing separator leaves an empty final
            // part: a; gives a and an empty string.
            parts.Add(part.ToString());
            return parts;
        }

        /// <summary>
        /// Drops each backslash that has a following character and keeps that character, which
        /// undoes the escapes written by ToValueString. Example: a\;b\\c becomes a;b\c. A lone
        /// trailing backslash is kept.
        /// </summary>
        private static string Unescape(string text)
        {
            StringBuilder value = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\' && i + 1 < text.Length)
                    i++;
                value.Append(text[i]);
            }
            return value.ToString();
        }

        /// <summary>
        /// Copies up to noOfChars characters of source, starting at startpos, into destination and
        /// returns the position after them, so calls can be chained to cut a string into chunks. A
        /// start at or past the end gives an empty destination and returns startpos unchanged.
        /// Example: a 20000-character source cut into 8000-character chunks gives 8000, 8000 and
        /// 4000 characters, then empty chunks; the returns are 8000, 16000, 20000, 20000.
        /// </summary>
        public static int assignSubString(ref string destination, string source, int startpos, int noOfChars)
        {
            if (startpos >= source.Length)
            {
                destination = "";
                return startpos;
            }

            // The number of characters left from startpos to the end.
            int length = source.Substring(startpos).Length;
            if (length <= noOfChars)
            {
                destination = source.Substring(startpos, length);
                return startpos + length;
            }
            else
            {
                destination = source.Substring(startpos, noOfChars);
                return startpos + noOfChars;
            }
        }
    }

    /// <summary>
    /// A filter with no fields of its own; cloning and comparison use the base behaviour.
    /// </summary>
    public class ScheduledFilter : Filter
    {
        public ScheduledFilter() : base()
        {  }

        public override Filter Clone()
        {
            ScheduledFilter scheduledFilterClone = new ScheduledFilter();
            scheduledFilterClone.CopyFields(this);
            return scheduledFilterClone;
        }

        public override bool SameContent(object obj)
        {
            ScheduledFilter scheduledFilter = obj as ScheduledFilter;
            if (!base.SameContent(scheduledFilter))
                return false;

            return true;
        }
    }

    /// <summary>
    /// A filter saved under a name, with descriptive and publishing fields. It is stored through
    /// the ReportFilter procedures and kept in the shared filter cache.
    /// </summary>
    public class NamedFilter : Filter
    {
        public string InfoText { get; set; }
        public NamedFilterType FilterType { get; set; }
        public string CreatorAgentName { get; private set; }
        public DateTime CreateTime { get; private set; }
        public DateTime LastChangedTime { get; private set; }
        public bool Published { get; set; }
        public List<OrgArea> PublishedAreas { get; set; }

        /// <summary>
        /// Defaults for a filter not yet saved: personal, unpublished, no creator, and both times
        /// set to now.
        /// </summary>
        public NamedFilter()
            : base()
        {
            InfoText = "";
            FilterType = NamedFilterType.personal;
            CreatorAgentName = "";
            CreateTime = DateTime.Now;
            LastChangedTime = DateTime.Now;
            Published = false;
            PublishedAreas = new List<OrgArea>();
        }

        /// <summary>
        /// Builds the filter without its terms and with no published areas; the overload below adds
        /// those. filter_type must hold a NamedFilterType name or value, since Enum.Parse throws an
        /// ArgumentException otherwise.
        /// </summary>
        public NamedFilter(KeyValueList dbRow) : base(dbRow["filter_id"].ToInt(), dbRow["gui_description"].ToString())
        {
            InfoText = dbRow["info_text"].ToString();
            FilterType = (NamedFilterType)Enum.Parse(typeof(NamedFilterType), dbRow["filter_type"].ToString());
            CreatorAgentName = dbRow["creator_agent_name"].ToString();
            CreateTime = CGDateTime.DbDateTimeToDateTime(dbRow["create_time"].ToString());
            LastChangedTime = CGDateTime.DbDateTimeToDateTime(dbRow["last_changed_time"].ToString());
            Published = dbRow["published"].ToBool();
            PublishedAreas = new List<OrgArea>();
        }

        /// <summary>
        /// A row of ReportFilterGetAll: the row above plus its terms (value_string, interval_string)
        /// and published_areas (org area names joined by ",").
        /// </summary>
        public NamedFilter(KeyValueList dbRow, DatabaseCache cache) : this(dbRow)
        {
            // Terms are resolved against the cache's full term list, so a name missing from that
            // list drops its term.
            AddTermsFromStrings(dbRow["value_string"].ToString(), dbRow["interval_string"].ToString(), cache.AllTerms);
            PublishedAreas = cache.AreasFromNames(dbRow["published_areas"].ToString());
        }

        /// <summary>
        /// The clone records this filter as its Original.
        /// </summary>
        public override Filter Clone()
        {
            NamedFilter namedFilterClone = new NamedFilter();
            namedFilterClone.CopyFields(this);
            namedFilterClone.Original = this;
            return namedFilterClone;
        }

        /// <summary>
        /// Unlike Clone, the result has no Original link back to this filter.
        /// </summary>
        public NamedFilter Copy()
        {
            NamedFilter namedFilterCopy = Clone() as NamedFilter;
            namedFilterCopy.Id = 0;   // New filter has zero id
            namedFilterCopy.Original = null;

            return namedFilterCopy;
        }

        /// <summary>
        /// Copies the descriptive fields after the base has copied the terms; Published and
        /// PublishedAreas are not set here.
        /// </summary>
        protected override void CopyFields(CGObject template)
        {
            NamedFilter namedFilterTemplate = template as NamedFilter;
            base.CopyFields(template);
            
            InfoText = namedFilterTemplate.InfoText;
            FilterType = namedFilterTemplate.FilterType;
            CreatorAgentName = namedFilterTemplate.CreatorAgentName;
            CreateTime = namedFilterTemplate.CreateTime;
            LastChangedTime = namedFilterTemplate.LastChangedTime;
        }

        /// <summary>
        /// Only InfoText and FilterType are compared on top of the base fields and terms; the
        /// creator, times and publishing fields do not count.
        /// </summary>
        public override bool SameContent(object obj)
        {
            NamedFilter namedFilter = obj as NamedFilter;
            if (!base.SameContent(namedFilter))
                return false;

            if (InfoText != namedFilter.InfoText)
                return false;
            if (FilterType != namedFilter.FilterType)
                return false;

            return true;
        }

        /// <summary>
        /// Inserts the filter with ReportFilterAdd3 and takes the new Id from the procedure's
        /// output parameter. The value string is cut into eight parameters of up to 8000 characters
        /// each, so the call carries at most 64000 of its characters. A shorter string leaves the
        /// unused chunks empty. The interval string is sent whole in one parameter.
        /// </summary>
        protected override void AddToDb()
        {
            string user = ReportUser.CurrentUser.UserName;
            string langName = ReportUser.CurrentUser.LangName;
            string filterString = ToValueString();
            int i = 0;
            string p1 = "";
            string p2 = "";
            string p3 = "";
            string p4 = "";
            string p5 = "";
            string p6 = "";
            string p7 = "";
            string p8 = "";

            // Each call starts where the previous one stopped. Example: a 9000-character string
            // fills p1 with 8000 characters and p2 with 1000, leaving p3 to p8 empty.
            i = assignSubString(ref p1, filterString, i, 8000);
            i = assignSubString(ref p2, filterString, i, 8000);
            i = assignSubString(ref p3, filterString, i, 8000);
            i = assignSubString(ref p4, filterString, i, 8000);
            i = assignSubString(ref p5, filterString, i, 8000);
            i = assignSubString(ref p6, filterString, i, 8000);
            i = assignSubString(ref p7, filterString, i, 8000);
            i = assignSubString(ref p8, filterString, i, 8000);

            CallSpMsg callSpMsg = new CallSpMsg("ReportFilterAdd3");
            callSpMsg.Params.Add(new Literal(GuiName));
            callSpMsg.Params.Add(new Literal(InfoText));
            callSpMsg.Params.Add(new Literal(FilterType.ToString()));
            callSpMsg.Params.Add(new Literal(p1));
            callSpMsg.Params.Add(new Literal(p2));
            callSpMsg.Params.Add(new Literal(p3));
            callSpMsg.Params.Add(new Literal(p4));
            callSpMsg.Params.Add(new Literal(p5));
            callSpMsg.Params.Add(new Literal(p6));
            callSpMsg.Params.Add(new Literal(p7));
            callSpMsg.Params.Add(new Literal(p8));
            callSpMsg.Params.Add(new Literal(ToIntervalString()));
            callSpMsg.AddOutParam("Id", DbType.INT);

            SpResult spResult = DbPort.RunSp(callSpMsg);
            Id = spResult["Id"].ToInt();
            
            // The creator and both times are set locally after the call, not read back from the
            // database.
            CreatorAgentName = user;
            CreateTime = DateTime.Now;
            LastChangedTime = DateTime.Now;

            // Only global filters are written to the admin log.
            if (FilterType == NamedFilterType.global)
                ReportAdminLog.LogFilterCreate(this);
        }

        /// <summary>
        /// Updates the stored filter by Id with ReportFilterChange3, splitting the value string
        /// into chunks the same way AddToDb does. Unlike the add call, no filter type is passed.
        /// </summary>
        protected override void ChangeInDb()
        {
            string user = ReportUser.CurrentUser.UserName;
            string langName = ReportUser.CurrentUser.LangName;
            string filterString = ToValueString();
            int i = 0;
            string p1 = "";
            string p2 = "";
            string p3 = "";
            string p4 = "";
            string p5 = "";
            string p6 = "";
            string p7 = "";
            string p8 = "";

            i = assignSubString(ref p1, filterString, i, 8000);
            i = assignSubString(ref p2, filterString, i, 8000);
            i = assignSubString(ref p3, filterString, i, 8000);
            i = assignSubString(ref p4, filterString, i, 8000);
            i = assignSubString(ref p5, filterString, i, 8000);
            i = assignSubString(ref p6, filterString, i, 8000);
            i = assignSubString(ref p7, filterString, i, 8000);
            i = assignSubString(ref p8, filterString, i, 8000);

            CallSpMsg callSpMsg = new CallSpMsg("ReportFilterChange3");
            callSpMsg.Params.Add(new Num(Id));
            callSpMsg.Params.Add(new Literal(GuiName));
            callSpMsg.Params.Add(new Literal(InfoText));
            callSpMsg.Params.Add(new Literal(p1));
            callSpMsg.Params.Add(new Literal(p2));
            callSpMsg.Params.Add(new Literal(p3));
            callSpMsg.Params.Add(new Literal(p4));
            callSpMsg.Params.Add(new Literal(p5));
            callSpMsg.Params.Add(new Literal(p6));
            callSpMsg.Params.Add(new Literal(p7));
            callSpMsg.Params.Add(new Literal(p8));
            callSpMsg.Params.Add(new Literal(ToIntervalString()));

            DbPort.RunSp(callSpMsg);

            LastChangedTime = DateTime.Now;
            if (FilterType == NamedFilterType.global)
                ReportAdminLog.LogFilterModify(this);
        }

        /// <summary>
        /// Deletes the filter by Id and, for a global filter, logs the delete after the procedure
        /// call returns.
        /// </summary>
        protected override void DelInDb()
        {
            CallSpMsg callSpMsg = new CallSpMsg("ReportFilterDel");
            callSpMsg.Params.Add(new Num(Id));

            DbPort.RunSp(callSpMsg);

            if (FilterType == NamedFilterType.global)
                ReportAdminLog.LogFilterDelete(this);
        }

        protected override void RemoveFromCache()
        {
            DbPort.DbCache.AllFilters.RemoveByDBName(DbName);
        }

        protected override void AddToCache()
        {
            DbPort.DbCache.AllFilters.Add(this);
            // The cache list is re-sorted by GuiName after each add, using string.CompareTo, which
            // compares with the current culture.
            DbPort.DbCache.AllFilters.Sort((t1, t2) => t1.GuiName.CompareTo(t2.GuiName));
        }
    }

    /// <summary>
    /// Base of each filter term; subclasses add their values or bounds and supply Clone.
    /// </summary>
    public abstract class FilterTerm
    {
        public Term Term { get; set; }
        
        public FilterTerm()
        {
            Term = null;
        }

        /// <summary>
        /// Null-safe comparison: two nulls are equal, a null and a non-null are not, and otherwise
        /// the virtual SameContent of o1 decides.
        /// </summary>
        public static bool SameContent(FilterTerm o1, FilterTerm o2)
        {
            if (o1 == null)
                return (o2 == null);

            return o1.SameContent(o2);
        }

        /// <summary>
        /// Compares Term with == and returns false when obj is not a FilterTerm; subclasses can
        /// extend this.
        /// </summary>
        public virtual bool SameContent(object obj)
        {
            FilterTerm filterTerm = obj as FilterTerm;

            return (filterTerm != null && Term == filterTerm.Term);
        }

        public abstract FilterTerm Clone();

        /// <summary>
        /// The Term reference is shared with the template, not cloned.
        /// </summary>
        protected virtual void CopyFields(FilterTerm template)
        {
            Term = template.Term;
        }
    }
}
