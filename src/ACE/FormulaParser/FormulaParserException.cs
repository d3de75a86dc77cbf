/*
 * Exception raised for a formula error, carrying the offending text in Value and its character
 * span in StartPos and EndPos.
 */
using System;

namespace ACE.FormulaParser
{
    public class FormulaParserException : Exception
    {
        #region Public members

        public string Value { get; private set; }
        public int StartPos { get; private set; }
        public int EndPos { get; private set; }

        public FormulaParserException(string message, string value, int startPos, int endPos)
            : base(message)
        {
            Value = value;
            StartPos = startPos;
            EndPos = endPos;
        }

        #endregion
    }
}
