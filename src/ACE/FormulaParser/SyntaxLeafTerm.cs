/*
 * Leaf that refers to a report term; its Value is the term's DbName, and it reports itself a
 * string expression when the term's datatype is StringTerm.
 */
using ACE.ReportLib;

namespace ACE.FormulaParser
{
    public class SyntaxLeafTerm : SyntaxLeaf
    {
        #region Public members

        public Term Term { get; private set; }

        #endregion

        #region Constructors

        public SyntaxLeafTerm(Term term, int startPos, int endPos)
            : base(term.DbName, startPos, endPos)
        {
            Term = term;
        }

        #endregion

        #region Other members

        public override bool IsExpressionAString()
        {
            return (Term.TermDatatype == TermDataType.StringTerm);
        }

        #endregion
    }
}
