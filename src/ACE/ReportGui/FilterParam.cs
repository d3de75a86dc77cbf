/*
 * Wraps one report filter term for the GUI, holding either a value-list term or an interval term
 * and deriving display strings, a tooltip and a has-value flag from it. The shared base class
 * shortens a display string to fit a caller-supplied length check by cutting characters and
 * appending an ellipsis. The constructors set the term and then call Init, which sets the area
 * flags and then calls Recalc. Update, Reset and Edit change the term and then call Recalc, so the
 * display strings stay in step with the term. The Croppable strings are reset to full length on
 * each recalculation and must be shortened again through the UpdateCroppable methods.
 */
using System;
using System.Collections.Generic;
using ACE.ReportLib;
using ACE.ReportGui.GuiControls;
using System.Windows;


namespace ACE.ReportGui
{
    public abstract class CanHandleACroppableName
    {
        public abstract void UpdateCroppableString(CheckIfStringLengthIsOkFunction IsStringLengthOk);

        /// <summary>
        /// The incoming value of croppedName is ignored and always overwritten. Characters are
        /// added one at a time while the prefix plus "..." still passes the check. Example:
        /// "Revenue" with a limit of five characters gives "Re...", because "Rev..." is six
        /// characters. If not even one character fits, the result is "..." alone.
        /// </summary>
        public virtual void UpdateCroppableString(string fullName, ref string croppedName, CheckIfStringLengthIsOkFunction IsStringLengthOk)
        {
            if (fullName == string.Empty || IsStringLengthOk(fullName))
            {
                croppedName = fullName;
            }
            else
            {
                croppedName = string.Empty;
                for (int i = 0; i < fullName.Length; i++)
                {
                    string temp = croppedName;
                    temp += fullName[i];
                    if (!IsStringLengthOk(temp + "..."))
                    {
                        break;
                    }

                    croppedName = temp;
                }
                croppedName += "...";
            }
        }
    }

    public class FilterParam : CanHandleACroppableName
    {
        public enum ParamType
        {
            mainParam,
            subParam,
            orgAreaParam,
            subAreaParam
        };
        /// <summary>
        /// Passed to the edit dialog as its owner window.
        /// </summary>
        private Window myOwner;

        public Term Term { get; set; }
        public FilterValuesTerm FilterValuesTerm { get; set; }
        public FilterIntervalTerm FilterIntervalTerm { get; set; }
        public List<OrgArea> OrgAreas { get; set; }
        public List<string> SubAreaNames { get; set; }

        public ParamType Type { get; set; }
        /// <summary>
        /// The type used for display; it starts equal to Type and only main and sub parameters let
        /// Update change it.
        /// </summary>
        public ParamType ViewType { get; set; }

        public bool IsEnabled { get; set; }
        public bool IsOrgAreaReport { get; set; }

        public bool IsDimensional { get; set; }
        public bool IsOrgAreaFilter { get; set; }
        public bool IsSubAreaFilter { get; set; }
        public bool HasValue { get; set; }
        public string GuiName { get; set; }
        public string CroppableGuiName { get; set; }
        public bool ShowHistoricData { get; set; }
        public string ShortValue { get; set; }
        public string CroppableShortValue { get; set; }
        public string TooltipValue { get; set; }

        /// <summary>
        /// The argument is cloned, so later changes to the caller's term do not reach this
        /// instance. Only the member matching the clone's runtime type is set, and the other stays
        /// null.
        /// </summary>
        public FilterParam(FilterTerm ftArg, ParamType type, bool isOrgAreaReport, Window owner)
        {
            FilterTerm ft = null;
            if (ftArg != null)
            {
                ft = ftArg.Clone();
            }

            Term = ft.Term;
            Type = type;
            IsOrgAreaReport = isOrgAreaReport;
            FilterValuesTerm = ft as FilterValuesTerm;
            if (FilterValuesTerm != null)
            {
                if (FilterValuesTerm.FilterValues == null)
                {
                    FilterValuesTerm.FilterValues = new List<string>();
                }

                FilterIntervalTerm = null;
            }
            else
            {
                FilterIntervalTerm = ft as FilterIntervalTerm;
                if (FilterIntervalTerm != null)
                {
                    FilterValuesTerm = null;
                }
            }
            myOwner = owner;

            Init();
        }

        /// <summary>
        /// A list-value term starts with an empty value list; every other datatype is treated as an
        /// interval term with no bounds set.
        /// </summary>
        public FilterParam(Term term, ParamType type, bool isOrgAreaReport, Window owner)
        {
            Term = term;
            Type = type;
            IsOrgAreaReport = isOrgAreaReport;
            if (term.TermDatatype == TermDataType.listvalue)
            {
                var filterValuesTerm = new FilterValuesTerm();
                filterValuesTerm.Term = term;
                filterValuesTerm.FilterValues = new List<string>();
                FilterValuesTerm = filterValuesTerm;
            }
            else
            {
                var filterIntervalTerm = new FilterIntervalTerm();
                filterIntervalTerm.Term = term;
                FilterIntervalTerm = filterIntervalTerm;
            }
            myOwner = owner;

            Init();
        }

        public void Init()
        {
            // Both names start as the full term name until UpdateCroppableString shortens the
            // croppable copy.
            CroppableGuiName = GuiName = Term.GuiName;
            IsDimensional = Term.DimensionalTerm;
            TooltipValue = "";
            ShortValue = "";
            ShowHistoricData = false;
            IsEnabled = true;
            HasValue = false;
            ViewType = Type;
            // The area flags must be set before the Recalc call at the end, because
            // RecalcFilterValues reads them to fill OrgAreas and SubAreaNames.
            IsOrgAreaFilter = false;
            if (Term.DbName == "org_gui_description")
            {
                IsOrgAreaFilter = true;
            }
            IsSubAreaFilter = false;
            if (Term.DbName == "subarea_gui_description")
            {
                IsSubAreaFilter = true;
            }

            Recalc();
        }

        public override void UpdateCroppableString(CheckIfStringLengthIsOkFunction IsStringLengthOk)
        {
            // The full name is always re-cropped from Term.GuiName, not from the already cropped
            // string.
            string s = CroppableGuiName;
            base.UpdateCroppableString(Term.GuiName, ref s, IsStringLengthOk);
            CroppableGuiName = s;
        }

        public void UpdateCroppableValueString(CheckIfStringLengthIsOkFunction IsStringLengthOk)
        {
            string s = CroppableShortValue;
            base.UpdateCroppableString(ShortValue, ref s, IsStringLengthOk);
            CroppableShortValue = s;
        }

        public void Update()
        {
            Recalc();
        }

        /// <summary>
        /// Only the member matching the new term's type is replaced, and the other member is left
        /// unchanged. A null term, or a subtype that is neither kind, throws before any state is
        /// changed.
        /// </summary>
        public void Update(FilterTerm fterm, ParamType viewType)
        {
            FilterTerm ft = null;
            if (fterm != null)
            {
                ft = fterm.Clone();
            }

            if (ft is FilterValuesTerm)
            {
                FilterValuesTerm = (FilterValuesTerm)ft;
            }
            else if (ft is FilterIntervalTerm)
            {
                FilterIntervalTerm = (FilterIntervalTerm)ft;
            }
            else
            {
                throw new ArgumentException("Unknown or no filter term", "fterm");
            }

            // Org-area and sub-area parameters keep the ViewType that Init set, so a caller cannot
            // move them to another view.
            if (Type != ParamType.orgAreaParam && Type != ParamType.subAreaParam)
            {
                ViewType = viewType;
            }

            Update();
        }

        public void Update(ParamType viewType)
        {
            if (Type != ParamType.orgAreaParam && Type != ParamType.subAreaParam)
            {
                ViewType = viewType;
            }

            Update();
        }

        /// <summary>
        /// Values are handled first and the interval second, so if both terms are set, the interval
        /// text is the one left in ShortValue and TooltipValue.
        /// </summary>
        private void Recalc()
        {
            RecalcFilterValues();
            RecalcFilterInterval();

            HasValue = ShortValue != "";
        }

        private void RecalcFilterValues()
        {
            if (FilterValuesTerm != null)
            {
                CroppableShortValue = ShortValue = FilterValuesTerm.FilterValues.StringListToString(", ");
                TooltipValue = FilterValuesTerm.FilterValues.StringListToString(", ");
                if (IsOrgAreaFilter)
                {
                    List<OrgArea> orgAreas = new List<OrgArea>();
                    var orgAreaList = ACE.ReportLib.DbPort.DbCache.ReportAccessAreas;

                    foreach (var s in FilterValuesTerm.FilterValues)
                    {
                        // Values are matched to cached areas by display name; values with no match
                        // are dropped silently, so OrgAreas can be shorter than the value list.
                        OrgArea oa = orgAreaList.Find(o => o.GuiName == s);
                        if (oa != null)
                        {
                            orgAreas.Add(oa);
                        }
                    }
                    OrgAreas = orgAreas;
                }
                if (IsSubAreaFilter)
                {
                    // The list is assigned by reference, so later changes to the value list, such
                    // as Clear in Reset or Sort in Edit, also change SubAreaNames.
                    SubAreaNames = FilterValuesTerm.FilterValues;
                }
            }
        }

        private void RecalcFilterInterval()
        {
            if (FilterIntervalTerm != null)
            {
                CroppableShortValue = ShortValue = FilterIntervalTerm.FilterIntervalTermToString();
                TooltipValue = ShortValue;
            }
        }

        public void Reset()
        {
            if (FilterValuesTerm != null)
            {
                // Clears the list in place rather than replacing it, so SubAreaNames, which shares
                // this list, also becomes empty.
                FilterValuesTerm.FilterValues.Clear();
            }
            if (FilterIntervalTerm != null)
            {
                FilterIntervalTerm.LowerValue = "";
                FilterIntervalTerm.UpperValue = "";
            }
            Recalc();
        }

        /// <summary>
        /// Clones of the current terms are kept before the modal dialog runs, which receives this
        /// instance, so changes can be detected afterwards. Returns true only when either term's
        /// content differs from its snapshot. It returns false when there is no term or when
        /// nothing changed.
        /// </summary>
        public bool Edit(TimePeriod timePeriod, List<OrgArea> orgAreas, List<string> subAreas)
        {
            bool retVal = false;
            if (FilterValuesTerm != null || FilterIntervalTerm != null)
            {
                FilterValuesTerm oldValuesTerm = null;
                if (FilterValuesTerm != null)
                {
                    oldValuesTerm = (FilterValuesTerm)FilterValuesTerm.Clone();
                }
                FilterIntervalTerm oldIntervalTerm = null;
                if (FilterIntervalTerm != null)
                {
                    oldIntervalTerm = (FilterIntervalTerm)FilterIntervalTerm.Clone();
                }

                DialogFilterParam dialogFilterParam = new DialogFilterParam(this,
                    timePeriod, orgAreas, subAreas, myOwner);
                dialogFilterParam.ShowDialog();

                // Update
                Recalc();
                if (!FilterTerm.SameContent(FilterValuesTerm, oldValuesTerm)
                    || !FilterTerm.SameContent(FilterIntervalTerm, oldIntervalTerm))
                {
                    if (FilterValuesTerm != null)
                    {
                        // Sorting happens after the comparison, so reordering alone never counts
                        // as a change. The values are recalculated again so that the short value
                        // and tooltip show the sorted order.
                        FilterValuesTerm.FilterValues.Sort();
                        RecalcFilterValues();
                    }
                    retVal = true;
                }

            }
            return retVal;
        }

        /// <summary>
        /// Returns a clone so the caller cannot change this parameter's terms. The value-list term
        /// wins if both are set, and the result is null if neither is set.
        /// </summary>
        public FilterTerm MakeFilterTerm()
        {
            if (FilterValuesTerm != null)
            {
                return FilterValuesTerm.Clone();
            }
            if (FilterIntervalTerm != null)
            {
                return FilterIntervalTerm.Clone();
            }
            return null;
        }
    }
}
