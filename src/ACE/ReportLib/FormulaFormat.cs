using ACE.CGCommon;
using ACE.InformantAPI;

namespace ACE.ReportLib
{
    /// <summary>
    /// How a formula's value is shown (a row of FormulaFormatGetAll): integer, floatOneDec,
    /// floatTwoDec, percent, timeHHMMSS or none. The formula code generator sets Alignment.
    /// </summary>
    public class FormulaFormat : CGObject
    {
        public string Alignment { get; set; }

        public FormulaFormat(KeyValueList dbRow, DatabaseCache cache)
            : base(dbRow["format_name"].ToString(), dbRow["gui_name"].ToString())
        {
            Alignment = dbRow["alignment"].ToString();
        }

        public override string ToString()
        {
            return GuiName;
        }
    }
}
