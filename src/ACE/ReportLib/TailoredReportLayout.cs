using System;
using ACE.CGCommon;
using ACE.InformantAPI;

namespace ACE.ReportLib
{
    /// <summary>
    /// A layout a tailored report can use (a row of ReportLayoutGetAll): its kind, sub type
    /// ("A4L" ...), how many formula columns it takes, their total width and the engine layout
    /// (LayoutObject, sent as Base64).
    /// </summary>
    public class TailoredReportLayout : CGObject
    {
        public LayoutType LayoutType { get; private set; }
        public string LayoutSubType { get; private set; }
        public int MaxFormulas { get; private set; }
        public int MaxWidth { get; private set; }
        public byte[] LayoutObject { get; private set; }

        public TailoredReportLayout(KeyValueList dbRow, DatabaseCache cache)
            : base(dbRow["layout_id"].ToInt(), dbRow["gui_name"].ToString())
        {
            LayoutType = (LayoutType)Enum.Parse(typeof(LayoutType), dbRow["layout_type"].ToString());
            LayoutSubType = dbRow["layout_sub_type"].ToString();
            MaxFormulas = dbRow["max_formulas"].ToInt();
            MaxWidth = dbRow["max_width"].ToInt();
            LayoutObject = Convert.FromBase64String(dbRow["layout_object"].ToString());
        }

        public override string ToString()
        {
            return GuiName;
        }
    }
}
