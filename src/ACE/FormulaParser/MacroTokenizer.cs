namespace ACE.FormulaParser
{
    /// <summary>
    /// Reads a term's formula macro for the code generator: "{name}" gives a Term token of value
    /// name, "%S.name" a Term token of value "%S.name" (a term of the collection), everything
    /// between them one Unknown token with the text as it is (so %F and %G stay in it), then EOF.
    /// </summary>
    public class MacroTokenizer
    {
        private string macro;
        private int pos;

        public MacroTokenizer(string macro)
        {
            this.macro = macro ?? "";
            pos = 0;
        }

        public Token Next()
        {
            int start = pos;
            if (pos >= macro.Length)
                return new Token(TokenKind.EOF, "", 1, pos + 1, pos, pos);

            if (macro[pos] == '{' && macro.IndexOf('}', pos) > 0)
            {
                pos = macro.IndexOf('}', pos) + 1;
                return new Token(TokenKind.Term, macro.Substring(start + 1, pos - start - 2), 1, start + 1, start, pos - 1);
            }

            if (IsForeignTerm(pos))
            {
                pos += 3;
                while (pos < macro.Length && (char.IsLetterOrDigit(macro[pos]) || macro[pos] == '_'))
                    pos++;
                return new Token(TokenKind.Term, macro.Substring(start, pos - start), 1, start + 1, start, pos - 1);
            }

            pos++;
            while (pos < macro.Length && !(macro[pos] == '{' && macro.IndexOf('}', pos) > 0) && !IsForeignTerm(pos))
                pos++;
            return new Token(TokenKind.Unknown, macro.Substring(start, pos - start), 1, start + 1, start, pos - 1);
        }

        private bool IsForeignTerm(int at)
        {
            return string.CompareOrdinal(macro, at, "%S.", 0, 3) == 0;
        }
    }
}
