/*
 * Pairs a stored procedure name with a list of terms.
 */
using System.Collections.Generic;

namespace ACE.ReportLib
{
    public class LegacyStoredProc
    {
        public string SpName { get; set; }
        public List<Term> terms { get; set; }
    }
}
