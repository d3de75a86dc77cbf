/*
 * Leaf for a numeric constant, keeping the number as the text it was read from.
 */
namespace ACE.FormulaParser
{
    public class SyntaxLeafNumeric : SyntaxLeaf
    {
        #region Constructors

        public SyntaxLeafNumeric(string value, int startPos, int endPos)
            : base(value, startPos, endPos)
        {
        }

        #endregion
    }
}
