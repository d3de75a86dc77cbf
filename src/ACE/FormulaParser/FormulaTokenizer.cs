using System.Collections.Generic;
using System.Text;
using ACE.ReportLib;

namespace ACE.FormulaParser
{
    /// <summary>
    /// Splits formula text into tokens: "{name}" is a Term when name is a term of the list (by
    /// DbName in the internal form, by GuiName in the external one), numbers, the symbols
    /// + - * / ( ), white space runs, and Unknown for the rest (words, other characters, braces
    /// that name no term). "{@name}" refers to an engine formula and is Unknown but no invalid
    /// term. The list ends with EOF. Positions count characters from 0; EndPos is the last
    /// character of the token; lines and columns count from 1.
    /// </summary>
    public class FormulaTokenizer
    {
        private const string Symbols = "+-*/()";

        public FormulaTokenizer(string text, FormulaRepresentation rep, List<Term> terms)
        {
            TokenizedData = new List<Token>();
            text = text ?? "";
            int pos = 0;
            int line = 1;
            int column = 1;

            while (pos < text.Length)
            {
                int start = pos;
                char c = text[pos];
                TokenKind kind = TokenKind.Unknown;
                Term term = null;

                if (c == '{')
                {
                    int close = text.IndexOf('}', pos);
                    pos = close < 0 ? text.Length : close + 1;
                    if (close < 0)
                        HasInvalidTerm = true;
                    else
                    {
                        string name = text.Substring(start + 1, close - start - 1);
                        term = terms.Find(t => (rep == FormulaRepresentation.Internal ? t.DbName : t.GuiName) == name);
                        if (term != null)
                            kind = TokenKind.Term;
                        else if (!name.StartsWith("@"))
                            HasInvalidTerm = true;
                    }
                }
                else if (char.IsWhiteSpace(c))
                {
                    kind = TokenKind.WhiteSpace;
                    while (pos < text.Length && char.IsWhiteSpace(text[pos]))
                        pos++;
                }
                else if (char.IsDigit(c) || (c == '.' && pos + 1 < text.Length && char.IsDigit(text[pos + 1])))
                {
                    kind = TokenKind.Number;
                    while (pos < text.Length && char.IsDigit(text[pos]))
                        pos++;
                    if (pos + 1 < text.Length && text[pos] == '.' && char.IsDigit(text[pos + 1]))
                    {
                        pos++;
                        while (pos < text.Length && char.IsDigit(text[pos]))
                            pos++;
                    }
                }
                else if (Symbols.IndexOf(c) >= 0)
                {
                    kind = TokenKind.Symbol;
                    pos++;
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_'))
                        pos++;
                }
                else
                    pos++;

                string value = text.Substring(start, pos - start);
                TokenizedData.Add(new Token(kind, term, value, line, column, start, pos - 1));

                foreach (char v in value)
                {
                    if (v == '\n')
                    {
                        line++;
                        column = 1;
                    }
                    else
                        column++;
                }
            }

            TokenizedData.Add(new Token(TokenKind.EOF, "", line, column, text.Length, text.Length));
        }

        public List<Token> TokenizedData { get; private set; }

        /// <summary>
        /// True when a "{...}" names no term (or is not closed).
        /// </summary>
        public bool HasInvalidTerm { get; private set; }

        /// <summary>
        /// The text with the terms named by GuiName.
        /// </summary>
        public string ExternalRepresentation
        {
            get { return Representation(FormulaRepresentation.External); }
        }

        /// <summary>
        /// The text with the terms named by DbName.
        /// </summary>
        public string InternalRepresentation
        {
            get { return Representation(FormulaRepresentation.Internal); }
        }

        /// <summary>
        /// The term token the character position is inside of (after its "{", up to its "}"), or
        /// null.
        /// </summary>
        public Token GetToken(int charPos)
        {
            return TokenizedData.Find(t => t.Kind == TokenKind.Term && t.StartPos < charPos && charPos <= t.EndPos);
        }

        public bool ContainsTerm(Term term)
        {
            return TokenizedData.Exists(t => t.Kind == TokenKind.Term && t.Term == term);
        }

        /// <summary>
        /// True when one term follows itself with only white space between.
        /// </summary>
        public bool SameTermTwiceAdjacent()
        {
            Token previous = null;
            foreach (Token token in TokenizedData)
            {
                if (token.Kind == TokenKind.WhiteSpace)
                    continue;
                if (token.Kind == TokenKind.Term && previous != null && previous.Kind == TokenKind.Term && previous.Term == token.Term)
                    return true;
                previous = token;
            }
            return false;
        }

        /// <summary>
        /// How a term name is written in a formula: "{" + name + "}".
        /// </summary>
        public static string DelimitedName(string name)
        {
            return "{" + name + "}";
        }

        /// <summary>
        /// True when the text has no character a term name starts with (a letter or "_"), so it is
        /// typed into a formula as it is.
        /// </summary>
        public static bool IsOutOfTermChars(string text)
        {
            foreach (char c in text)
            {
                if (char.IsLetter(c) || c == '_')
                    return false;
            }
            return true;
        }

        private string Representation(FormulaRepresentation rep)
        {
            StringBuilder s = new StringBuilder();
            foreach (Token token in TokenizedData)
            {
                if (token.Kind == TokenKind.Term)
                    s.Append(DelimitedName(rep == FormulaRepresentation.Internal ? token.Term.DbName : token.Term.GuiName));
                else
                    s.Append(token.Value);
            }
            return s.ToString();
        }
    }
}
