using System.Collections.Generic;
using ACE.InformantAPI;
using ACE.ReportProtocol;

namespace ACE.ReportLib
{
    /// <summary>
    /// What the session reads from the server once, after login: made by DbPort.FillDbCache.
    /// </summary>
    public class DatabaseCache
    {
        public DatabaseCache()
        {
            ReportUser.CurrentUser.FillFromDb();

            AccessFunctions = new CGAccessFunctionList();
            AccessFunctions.FillFromDb();
            if (AccessFunctions.All.Count == 0)
                throw new LoginException(this, "DatabaseCache", LoginResult.statAccessFunctionsMissing);

            ReportAccessAreas = new OrgAreaList();
            ReportAccessAreas.FillFromDb();
            if (ReportAccessAreas.Count == 0)
                throw new LoginException(this, "DatabaseCache", LoginResult.noAreaAccess);

            GlobalParams = new GlobalParams();
            GlobalParams.FillFromDb();

            AllFormulaFormats = new List<FormulaFormat>();
            foreach (KeyValueList row in DbPort.GetDataSet(new CallSpMsg("FormulaFormatGetAll")))
                AllFormulaFormats.Add(new FormulaFormat(row, this));

            AllTerms = new List<Term>();
            foreach (KeyValueList row in DbPort.GetDataSet(new CallSpMsg("TermGetAll")))
                AllTerms.Add(new Term(row, this));
        }

        static DatabaseCache()
        {
            TimeUnits = new TimeUnits();
        }

        public static TimeUnits TimeUnits { get; private set; }

        public CGAccessFunctionList AccessFunctions { get; private set; }

        public OrgAreaList ReportAccessAreas { get; private set; }

        public GlobalParams GlobalParams { get; private set; }

        public List<FormulaFormat> AllFormulaFormats { get; private set; }

        public List<Term> AllTerms { get; private set; }
    }
}
