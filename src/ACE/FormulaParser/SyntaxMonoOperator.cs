/*
 * Unary operator node; the parser creates it only for a leading minus.
 */
namespace ACE.FormulaParser
{
    public class SyntaxMonoOperator : SyntaxNode
    {
        #region Public members

        public string Operator { get; set; }
        public SyntaxNode Operand { get; set; }

        #endregion
    }
}
