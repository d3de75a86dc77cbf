/*
 * Holds one lexical token of a formula: its kind, text, line and column, start and end positions,
 * and optionally a Term. Every value is set once by a constructor and is only read afterwards.
 */
using ACE.ReportLib;
namespace ACE.FormulaParser
{
    public class Token
    {
        private int line;
        private int column;
        private string value;
        private TokenKind kind;

        /// <summary>
        /// Leaves Term null, so code that reads Term must handle tokens built this way.
        /// </summary>
        public Token(TokenKind kind, string value, int line, int column, int startPos, int endPos)
        {
            this.kind = kind;
            this.value = value;
            this.line = line;
            this.column = column;

            this.StartPos = startPos;
            this.EndPos = endPos;
            this.Term = null;
        }

        public Token(TokenKind kind, Term term, string value, int line, int column, int startPos, int endPos)
        {
            this.kind = kind;
            this.value = value;
            this.line = line;
            this.column = column;

            this.StartPos = startPos;
            this.EndPos = endPos;
            this.Term = term;
        }

        public int Column
        {
            get
            {
                return column;
            }
        }

        /// <summary>
        /// StartPos and EndPos are stored exactly as given. Neither constructor checks that they
        /// are ordered or that they agree with the length of Value.
        /// </summary>
        public int StartPos { get; private set; }
        public int EndPos { get; private set;} 

        public Term Term { get; private set; } 

        public TokenKind Kind
        {
            get
            {
                return kind;
            }
        }

        public int Line
        {
            get
            {
                return line;
            }
        }

        public string Value
        {
            get
            {
                return value;
            }
        }
    }
}
