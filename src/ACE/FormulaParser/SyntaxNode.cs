/*
 * Abstract root of the formula tree; by default a node is not a string expression.
 */
using ACE.ReportLib;

namespace ACE.FormulaParser
{
    public abstract class SyntaxNode
    {
        #region Virtual methods

        public virtual bool IsExpressionAString()
        {
            return false;
        }

        #endregion
    }
}
