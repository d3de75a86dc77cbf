/*
 * Binary operator node of the formula tree, holding its operator text and two operand subtrees.
 */
namespace ACE.FormulaParser
{
    public class SyntaxDualOperator : SyntaxNode
    {
        #region Public members

        public string Operator { get; set; }
        public SyntaxNode LeftOperand { get; set; }
        public SyntaxNode RightOperand { get; set; }

        #endregion
    }
}
