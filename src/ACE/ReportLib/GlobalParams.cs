using System.Collections.Generic;
using ACE.InformantAPI;
using ACE.ReportProtocol;

namespace ACE.ReportLib
{
    /// <summary>
    /// The server's global parameters by name (companyName, reportMaxDaysAllowed ...), read by
    /// GlobalParamGet.
    /// </summary>
    public class GlobalParams
    {
        private Dictionary<string, string> values = new Dictionary<string, string>();

        public string this[string name]
        {
            get { return values[name]; }
        }

        /// <summary>
        /// Throws when the parameter is missing or no number.
        /// </summary>
        public int AsInt(string name)
        {
            return int.Parse(values[name]);
        }

        public void FillFromDb()
        {
            foreach (KeyValueList row in DbPort.GetDataSet(new CallSpMsg("GlobalParamGet")))
            {
                values[row["name"].ToString()] = row["value"].ToString();
            }
        }
    }
}
