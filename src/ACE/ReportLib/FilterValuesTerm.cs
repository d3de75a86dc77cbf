/*
 * Filter term holding a list of value strings; Clone copies them into the new term's own list, and
 * SameContent adds a list comparison to the base check.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ACE.ReportLib
{
    public class FilterValuesTerm : FilterTerm
    {
        public List<string> FilterValues { get; set; }

        #region Constructors

        public FilterValuesTerm()
            : base()
        {
            FilterValues = new List<string>();
        }

        #endregion

        #region Public methods

        public override FilterTerm Clone()
        {
            FilterValuesTerm filterValuesTerm = new FilterValuesTerm();

            filterValuesTerm.CopyFields(this);

            return filterValuesTerm;
        }

        #endregion

        #region Other members

        protected override void CopyFields(FilterTerm template)
        {
            base.CopyFields(template);

            FilterValuesTerm filterValuesTerm = template as FilterValuesTerm;

            // Appends to the list created by the constructor, so the clone gets its own list and
            // later edits to either term's list leave the other unchanged.
            foreach (string s in filterValuesTerm.FilterValues)
                FilterValues.Add(s);
        }

        public override bool SameContent(object obj)
        {
            FilterValuesTerm other = obj as FilterValuesTerm;

            if (!base.SameContent(other))
                return false;

            // Order and duplicates count: [a, b] and [b, a] are different content.
            if (!FilterValues.SequenceEqual(other.FilterValues))
                return false;

            return true;
        }

        #endregion
    }
}
