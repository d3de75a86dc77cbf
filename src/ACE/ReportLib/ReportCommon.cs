/*
 * Holds the current user's access rights and org area access as loaded from the database.
 * CGAccessFunctionList reads the user's rights and answers whether a right is held for an object
 * class, counting stronger rights as covering weaker ones. OrgAreaList groups area access rows
 * into org areas with their sub areas. The OrgArea and OrgAreaList queries then filter those areas
 * by direct access and by the Existing flag.
 */
using ACE.CGCommon;
using ACE.InformantAPI;
using ACE.ReportProtocol;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ACE.ReportLib
{
    public class CGAccessFunction
    {
        public AccessRight Right { get; private set; }
        public string RightGuiDescription { get; private set; }
        public string ObjectClassName { get; private set; }
        public string ObjectClassGuiDescription { get; private set; }

        /// <summary>
        /// right_name must hold an AccessRight name or value, since Enum.Parse throws on any other
        /// text.
        /// </summary>
        public CGAccessFunction(KeyValueList dbRow)
        {
            Right = (AccessRight)Enum.Parse(typeof(AccessRight), dbRow["right_name"].ToString());
            RightGuiDescription = dbRow["right_gui_description"].ToString();
            ObjectClassName = dbRow["object_class_name"].ToString();
            ObjectClassGuiDescription = dbRow["object_class_gui_description"].ToString();
        }
    }

    public class CGAccessFunctionList
    {
        public List<CGAccessFunction> All { get; private set; }

        public CGAccessFunctionList()
        {
            All = new List<CGAccessFunction>();
        }

        /// <summary>
        /// Appends to All without clearing it, so a second call adds the same rows again.
        /// </summary>
        public void FillFromDb()
        {
            CallSpMsg callSpMsg = new CallSpMsg("AccessFunctionGetByCurrent");
            MetaList dataSet = DbPort.GetDataSet(callSpMsg);
            foreach (KeyValueList row in dataSet)
            {
                row.AllowNonExistingKeys = false;
                All.Add(new CGAccessFunction(row));
            }
        }

        /// <summary>
        /// Stronger rights cover weaker ones: own satisfies own, modify, execute and view; modify
        /// satisfies modify, execute and view; execute and view each satisfy only themselves.
        /// Example: a modify row for class r answers true for view on r, but an execute row answers
        /// false for view. Any other right value returns false.
        /// </summary>
        public bool HasAccessFunction(AccessRight right, string objectClassName)
        {
            int noOfAccessFunctions = 0;

            switch (right)
            {
                case AccessRight.own:
                    noOfAccessFunctions = All
                        .Where(a => a.Right == right &&
                        a.ObjectClassName == objectClassName)
                        .Select(a => a.ObjectClassName).Count();
                    break;

                case AccessRight.modify:
                    noOfAccessFunctions = All
                        .Where(a => (a.Right == AccessRight.modify ||
                        a.Right == AccessRight.own) &&
                        a.ObjectClassName == objectClassName)
                        .Select(a => a.ObjectClassName).Count();
                    break;

                case AccessRight.execute:
                    noOfAccessFunctions = All
                        .Where(a => (a.Right == AccessRight.execute ||
                        a.Right == AccessRight.modify ||
                        a.Right == AccessRight.own) &&
                        a.ObjectClassName == objectClassName)
                        .Select(a => a.ObjectClassName).Count();
                    break;

                case AccessRight.view:
                    noOfAccessFunctions = All
                        .Where(a => (a.Right == AccessRight.view ||
                        a.Right == AccessRight.modify ||
                        a.Right == AccessRight.own) &&
                        a.ObjectClassName == objectClassName)
                        .Select(a => a.ObjectClassName).Count();
                    break;
            }

                return noOfAccessFunctions > 0;
        }
    }

    public class SubArea : ACE.CGCommon.CGObject
    {
        public bool Existing { get; set; }

        public SubArea(string dbName, string guiName)
            : base(dbName, guiName)
        {
            Existing = true;
        }
    }

    public class OrgArea : ACE.CGCommon.CGObject
    {
        /// <summary>
        /// Set by OrgAreaList.FillFromDb. An org area built only from sub area rows keeps Existing
        /// true and HasOrgAreaAccess false.
        /// </summary>
        public bool Existing { get; set; }
        public bool HasOrgAreaAccess { get; set; }
        public List<SubArea> SubAreas { get;  private set; }

        public OrgArea(string dbName, string guiName)
            : base (dbName, guiName)
        {
            Existing = true;
            HasOrgAreaAccess = false;
            SubAreas = new List<SubArea>();
        }

        /// <summary>
        /// A removed org area yields no sub areas at all, even ones still marked as existing.
        /// </summary>
        public List<SubArea> AccessSubAreas()
        {
            if (Existing)
                return SubAreas.FindAll(s => s.Existing == true);
            else
                return new List<SubArea>();
        }

        public List<SubArea>ReportExistingSubAreas()
        {
            return AccessSubAreas();
        }

        /// <summary>
        /// Returns the sub areas marked as removed, again only while the org area itself exists.
        /// </summary>
        public List<SubArea>ReportRemovedSubAreas()
        {
            if (Existing)
                return SubAreas.FindAll(s => s.Existing == false);
            else
                return new List<SubArea>();
        }

        /// <summary>
        /// Matches by GUI name regardless of Existing; an empty name list gives false.
        /// </summary>
        public bool ReportAccessToAnySubArea(List<string> subAreaGuiNames)
        {
            foreach (string guiName in subAreaGuiNames)
            {
                if (SubAreas.Find(s => s.GuiName == guiName) != null)
                    return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Org areas in the order first seen in the database rows, with one entry per orgarea_name.
    /// </summary>
    public class OrgAreaList : List<OrgArea>
    {
        /// <summary>
        /// Direct access means a row without a sub area granted the org area itself.
        /// </summary>
        public List<OrgArea> AccessDirectOrgAreas()
        {
            return this.FindAll(o => o.HasOrgAreaAccess == true && o.Existing == true);
        }

        /// <summary>
        /// Also includes org areas reached only through their sub areas.
        /// </summary>
        public List<OrgArea> AccessAllOrgAreas()
        {
            return this.FindAll(o => o.Existing == true);
        }

        /// <summary>
        /// Each row grants either an org area itself (empty subarea_name) or one of its sub areas,
        /// and rows are grouped by orgarea_name. The GUI description comes from the first row seen
        /// for an org area. The org area's existing flag comes only from a direct row. Example:
        /// rows (A, no sub area, existing 0) and (A, s1, existing 1) give A with direct access,
        /// Existing false and sub area s1, so A.AccessSubAreas() is empty.
        /// </summary>
        public void FillFromDb()
        {
            CallSpMsg callSpMsg = new CallSpMsg("ReportAreaAccessGet");
            MetaList dataSet = DbPort.GetDataSet(callSpMsg);
            foreach (KeyValueList row in dataSet)
            {
                row.AllowNonExistingKeys = false;
                OrgArea orgArea = this.Find(o => o.DbName == row["orgarea_name"].ToString());
                if (orgArea == null)
                {
                    orgArea = new OrgArea(row["orgarea_name"].ToString(), row["org_gui_description"].ToString());
                    if (row["subarea_name"].ToString() == "")
                    {
                        orgArea.Existing = row["existing"].ToBool();
                        orgArea.HasOrgAreaAccess = true;
                    }
                    else
                    {
                        orgArea.HasOrgAreaAccess = false;
                        SubArea subArea = new SubArea(row["subarea_name"].ToString(), row["subarea_gui_description"].ToString());
                        subArea.Existing = row["existing"].ToBool();
                        orgArea.SubAreas.Add(subArea);
                    }
                    this.Add(orgArea);
                }
                else
                {
                    if (row["subarea_name"].ToString() == "")
                    {
                        orgArea.Existing = row["existing"].ToBool();
                        orgArea.HasOrgAreaAccess = true;
                    }
                    else
                    {
                        SubArea subArea = new SubArea(row["subarea_name"].ToString(), row["subarea_gui_description"].ToString());
                        subArea.Existing = row["existing"].ToBool();
                        orgArea.SubAreas.Add(subArea);
                    }
                }
            }
        }

        public List<OrgArea> ReportDirectExistingOrgAreas()
        {
            return AccessDirectOrgAreas();
        }

        /// <summary>
        /// Org areas that were granted directly but no longer exist.
        /// </summary>
        public List<OrgArea> ReportDirectRemovedOrgAreas()
        {
            return this.FindAll(o => o.HasOrgAreaAccess == true && o.Existing == false);
        }

        public List<OrgArea> ReportDirectOrImplicitExistingOrgAreas()
        {
            return this.FindAll(o => o.Existing == true);
        }

        /// <summary>
        /// Matches by GUI name among directly granted org areas, whether or not they still exist.
        /// </summary>
        public bool ReportDirectAccessToAnyOrgArea(List<string> orgAreaGuiNames)
        {
            foreach (string guiName in orgAreaGuiNames)
            {
                if (this.Find(o => o.HasOrgAreaAccess == true && o.GuiName == guiName) != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Any org area in the list counts, whether reached directly or through sub areas, removed
        /// or not.
        /// </summary>
        public bool ReportAccessToAnyOrgArea(List<string> orgAreaGuiNames)
        {
            foreach (string guiName in orgAreaGuiNames)
            {
                if (this.Find(o => o.GuiName == guiName) != null)
                    return true;
            }

            return false;
        }
    }
}
