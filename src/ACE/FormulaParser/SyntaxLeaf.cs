/*
 * Base of the tree's leaf nodes, holding the leaf's text and its character span in the formula;
 * Value may still be changed within the assembly.
 */
namespace ACE.FormulaParser
{
    public abstract class SyntaxLeaf : SyntaxNode
    {
        #region Public members

        public string Value { get; internal set; }
        public int StartPos { get; private set; }
        public int EndPos { get; private set; }

        #endregion

        #region Constructors

        public SyntaxLeaf(string value, int startPos, int endPos)
            : base()
        {
            Value = value;
            StartPos = startPos;
            EndPos = endPos;
        }

        #endregion
    }
}
