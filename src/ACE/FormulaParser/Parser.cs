/*
 * Turns formula text into a syntax tree by recursive descent over the token list of a
 * FormulaTokenizer built against the StatCollection's terms. Setting ExternalRepresentation
 * tokenizes and parses at once, rethrowing any FormulaParserException. Setting
 * InternalRepresentation only tokenizes and leaves the tree to be built on the first SyntaxTree
 * read. Parsing walks Expression, Term, Factor and UnsignedFactor, which share CurrentPos as the
 * cursor into the tokens and skip whitespace tokens through AdvanceToken. Operands of + and - may
 * not be numeric constants, and no leaf term used as an operand may be a special or string term.
 */
using System;
using System.Collections.Generic;
using ACE.ReportLib;

namespace ACE.FormulaParser
{
    public class Parser
    {
        #region Private members

        /// <summary>
        /// Cached tree; null means not yet parsed or the last parse failed, and SyntaxTree then
        /// parses again.
        /// </summary>
        private SyntaxNode syntaxTree;

        #endregion

        #region Constructors

        /// <summary>
        /// Starts with no tokenizer, so until a representation is set the representations read as
        /// empty, TokenizedData is empty and ContainsTerm is false.
        /// </summary>
        public Parser(StatCollection collection)
        {
            syntaxTree = null;
            Tokenizer = null;

            StatCollection = collection;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Delegates to the current tokenizer; false when no representation has been set.
        /// </summary>
        public bool ContainsTerm(Term term)
        {
            if (Tokenizer == null)
                return false;

            return Tokenizer.ContainsTerm(term);
        }

        public string ExternalRepresentation
        {
            get
            {
                return GetExternalRepresentation();
            }

            // Builds a new tokenizer from external text and parses it at once, so invalid text
            // throws here rather than on a later SyntaxTree read.
            set
            {
                FormulaTokenizer localTokenizer = new FormulaTokenizer(value, FormulaRepresentation.External,
                    StatCollection.Terms);

                SetExternalRepresentation(localTokenizer);
            }
        }

        public string InternalRepresentation
        {
            get
            {
                return GetInternalRepresentation();
            }

            // Only tokenizes; the tree is built lazily on the next SyntaxTree read, so a syntax
            // error in internal text surfaces there.
            set
            {
                syntaxTree = null;
                CurrentPos = 0;
                Tokenizer = new FormulaTokenizer(value, FormulaRepresentation.Internal,
                    StatCollection.Terms);
            }
        }

        public List<Token> TokenizedData
        {
            get
            {
                if (Tokenizer == null)
                    return new List<Token>();

                return Tokenizer.TokenizedData;
            }
        }

        public Token GetToken(int characterPos)
        {
            if (Tokenizer == null)
                return null;

            return Tokenizer.GetToken(characterPos);
        }

        public StatCollection StatCollection { get; private set; }

        /// <summary>
        /// Parses on first read; if Parse throws, the cache stays null and the exception reaches
        /// the caller.
        /// </summary>
        public SyntaxNode SyntaxTree
        {
            get
            {
                if (syntaxTree == null)
                    Parse();

                return syntaxTree;
            }
        }

        /// <summary>
        /// Checks only that every token is known, not the grammar: null or empty text counts as
        /// valid, and a tokenizer exception or any Unknown token gives false.
        /// </summary>
        public bool IsValidTokens(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                try
                {
                    FormulaTokenizer localTokenizer = new FormulaTokenizer(text, FormulaRepresentation.External,
                        StatCollection.Terms);
                    foreach (Token token in localTokenizer.TokenizedData)
                    {
                        if (token.Kind == TokenKind.Unknown)
                        {
                            return false;
                        }
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Resets the cursor and cache before parsing; on failure it clears them again and
        /// rethrows, but the new tokenizer stays in place, so the representation getters then
        /// reflect the rejected text.
        /// </summary>
        public void SetExternalRepresentation(FormulaTokenizer tokenizer)
        {
            syntaxTree = null;
            CurrentPos = 0;

            Tokenizer = tokenizer;

            try
            {
                Parse();
            }
            catch
            {
                syntaxTree = null;
                CurrentPos = 0;
                throw;
            }
        }

        #endregion

        #region Private methods

        private string GetExternalRepresentation()
        {
            if (Tokenizer == null)
                return "";

            return Tokenizer.ExternalRepresentation;
        }

        private string GetInternalRepresentation()
        {
            if (Tokenizer == null)
                return "";

            return Tokenizer.InternalRepresentation;
        }

        /// <summary>
        /// Entry point of the descent; after a successful parse CurrentPos rests on the EOF token.
        /// </summary>
        private void Parse()
        {
            CurrentPos = 0;
            SkipWhiteSpace();

            SyntaxNode tree = Expression();

            // The whole input must be consumed; trailing tokens such as an unmatched ")" are an
            // error, and then no tree is kept, so the next read parses again from the start.
            AssertToken(TokenKind.EOF);

            syntaxTree = tree;
        }

        /// <summary>
        /// Relies on the token list ending with an EOF token, which stops the scan; without one the
        /// index would run past the end.
        /// </summary>
        private void SkipWhiteSpace()
        {
            while (TokenizedData[CurrentPos].Kind != TokenKind.EOF &&
                TokenizedData[CurrentPos].Kind == TokenKind.WhiteSpace)
            {
                CurrentPos += 1;
            }
        }

        #endregion

        #region Recursive descent

        /// <summary>
        /// Null until a representation is set; every descent method reads the tokens through it.
        /// </summary>
        private FormulaTokenizer Tokenizer { get; set; }
        /// <summary>
        /// Shared cursor into TokenizedData for all descent methods; after each AdvanceToken it
        /// rests on a non-whitespace token or EOF.
        /// </summary>
        private int CurrentPos { get; set; }

        private Token CurrentToken
        {
            get
            {
                return TokenizedData[CurrentPos];
            }
        }

        /// <summary>
        /// Looks one significant token ahead without moving CurrentPos: whitespace after the
        /// current token is skipped, and at EOF the EOF token itself is returned.
        /// </summary>
        private Token NextToken
        {
            get
            {
                if (Tokenizer.TokenizedData[CurrentPos].Kind == TokenKind.EOF)
                {
                    return Tokenizer.TokenizedData[CurrentPos];
                }
                else
                {
                    int pos = CurrentPos + 1;

                    while (TokenizedData[pos].Kind != TokenKind.EOF &&
                        TokenizedData[pos].Kind == TokenKind.WhiteSpace)
                    {
                        pos += 1;
                    }

                    return TokenizedData[pos];
                }
            }
        }

        /// <summary>
        /// Never moves past EOF, so calls at the end keep returning the EOF token as CurrentToken
        /// instead of indexing out of range.
        /// </summary>
        private void AdvanceToken()
        {
            if (Tokenizer.TokenizedData[CurrentPos].Kind != TokenKind.EOF)
            {
                CurrentPos += 1;
            }

            SkipWhiteSpace();
        }

        /// <summary>
        /// Reports the current token's text and span, so the exception points at the offending
        /// token.
        /// </summary>
        private void AssertToken(TokenKind kind)
        {
            if (CurrentToken.Kind != kind)
            {
                throw new FormulaParserException("Illegal syntax",
                    CurrentToken.Value, CurrentToken.StartPos, CurrentToken.EndPos);
            }
        }

        private void AssertSymbol(string value)
        {
            if (CurrentToken.Kind != TokenKind.Symbol || CurrentToken.Value != value)
            {
                throw new FormulaParserException("Illegal syntax",
                    CurrentToken.Value, CurrentToken.StartPos, CurrentToken.EndPos);
            }
        }

        /// <summary>
        /// Only a leaf term is checked; an operator node passes here because its own leaves were
        /// checked when it was built. For example a + b with a special term a throws, naming its
        /// GuiName.
        /// </summary>
        private void AssertNotSpecialOrString(SyntaxNode node)
        {
            if (node is SyntaxLeafTerm)
            {
                SyntaxLeafTerm leafTerm = node as SyntaxLeafTerm;

                if (leafTerm.Term.TermCategory == TermCategory.special ||
                    leafTerm.Term.TermCategory == TermCategory.stringCategory)
                {
                    throw new FormulaParserException("Special or string terms may not be used in an expression",
                        leafTerm.Term.GuiName, leafTerm.StartPos, leafTerm.EndPos);
                }
            }
        }

        /// <summary>
        /// Used only for + and - operands, so a*2 is accepted while a+2 or 2-a throws; a constant
        /// inside a product, as in a*2+b, passes because the left operand is then an operator node.
        /// </summary>
        private void AssertNotConstant(SyntaxNode node)
        {
            if (node is SyntaxLeafNumeric)
            {
                throw new FormulaParserException("Numeric constants may not be used with + or -",
                    (node as SyntaxLeafNumeric).Value, (node as SyntaxLeafNumeric).StartPos,
                    (node as SyntaxLeafNumeric).EndPos);
            }
        }

        /// <summary>
        /// Builds a left-leaning chain of + and - nodes over the terms; with no + or - after the
        /// first term, that term is returned unchanged.
        /// </summary>
        private SyntaxNode Expression()     // Expression :: = term{("+" | "-") term}
        {
            SyntaxNode leftTerm = Term();

            if (CurrentToken.Kind == TokenKind.Symbol)
            {
                if (CurrentToken.Value == "+" || CurrentToken.Value == "-")
                {
                    SyntaxDualOperator binaryOp = new SyntaxDualOperator();

                    binaryOp.Operator = CurrentToken.Value;

                    AdvanceToken();

                    // The right side is one term; further terms are added by the loop below, so
                    // a-b-c is built as (a-b)-c.
                    SyntaxNode rightTerm = Term();

                    binaryOp.LeftOperand = leftTerm;
                    binaryOp.RightOperand = rightTerm;

                    // Checks run after the right term is parsed, so an error in it is reported
                    // before one on the left.
                    AssertNotSpecialOrString(leftTerm);
                    AssertNotConstant(leftTerm);
                    AssertNotSpecialOrString(rightTerm);
                    AssertNotConstant(rightTerm);

                    // Only the new right term needs checking here, because the tree on the left
                    // already passed its checks when it was built.
                    while ((CurrentToken.Kind == TokenKind.Symbol) &&
                        (CurrentToken.Value == "+" || CurrentToken.Value == "-"))
                    {
                        SyntaxDualOperator binaryOpOuter = new SyntaxDualOperator();
                        binaryOpOuter.Operator = CurrentToken.Value;

                        AdvanceToken();

                        SyntaxNode rightFactor = Term();

                        binaryOpOuter.LeftOperand = binaryOp;
                        binaryOpOuter.RightOperand = rightFactor;

                        AssertNotSpecialOrString(rightFactor);
                        AssertNotConstant(rightFactor);

                        binaryOp = binaryOpOuter;
                    }

                    return binaryOp;
                }
            }

            return leftTerm;
        }

        /// <summary>
        /// Same shape as Expression one level down, so * and / bind tighter: a+b*c gives a + (b*c).
        /// Constants are allowed here; only special and string terms are rejected.
        /// </summary>
        private SyntaxNode Term()           // term :: = factor {(“*” | “/”) factor}
        {
            SyntaxNode leftFactor = Factor();

            if (CurrentToken.Kind == TokenKind.Symbol)
            {
                if (CurrentToken.Value == "*" || CurrentToken.Value == "/")
                {
                    SyntaxDualOperator binaryOp = new SyntaxDualOperator();

                    binaryOp.Operator = CurrentToken.Value;

                    AdvanceToken();

                    SyntaxNode rightFactor = Factor();

                    binaryOp.LeftOperand = leftFactor;
                    binaryOp.RightOperand = rightFactor;

                    AssertNotSpecialOrString(leftFactor);
                    AssertNotSpecialOrString(rightFactor);

                    while ((CurrentToken.Kind == TokenKind.Symbol) &&
                        (CurrentToken.Value == "*" || CurrentToken.Value == "/"))
                    {
                        SyntaxDualOperator binaryOpOuter = new SyntaxDualOperator();
                        binaryOpOuter.Operator = CurrentToken.Value;

                        AdvanceToken();

                        SyntaxNode rightFactorInner = Factor();

                        binaryOpOuter.LeftOperand = binaryOp;
                        binaryOpOuter.RightOperand = rightFactorInner;

                        AssertNotSpecialOrString(rightFactorInner);

                        binaryOp = binaryOpOuter;
                    }

                    return binaryOp;
                }
            }

            return leftFactor;
        }

        /// <summary>
        /// At most one sign is taken: a leading + is dropped without a node, and - becomes a
        /// SyntaxMonoOperator. A second sign, as in --a, fails in UnsignedFactor because it is
        /// neither a term, a number nor "(".
        /// </summary>
        private SyntaxNode Factor()         // factor :: = [(“+” | “-”)] unsignedFactor
        {
            if (CurrentToken.Kind == TokenKind.Symbol)
            {
                switch (CurrentToken.Value)
                {
                    case "+":
                        AdvanceToken();

                        return UnsignedFactor();

                    case "-":
                        SyntaxMonoOperator unaryOp = new SyntaxMonoOperator();

                        unaryOp.Operator = "-";

                        AdvanceToken();

                        unaryOp.Operand = UnsignedFactor();

                        AssertNotSpecialOrString(unaryOp.Operand);

                        return unaryOp;
                }
            }

            return UnsignedFactor();
        }

        /// <summary>
        /// Parentheses add no node: the inner Expression tree is returned directly, so (a) yields
        /// the same leaf as a.
        /// </summary>
        private SyntaxNode UnsignedFactor() // UnsignedFactor :: = TERM | NUMBER | '(' Expression ')'
        {
            switch (CurrentToken.Kind)
            {
                case TokenKind.Term:
                    SyntaxLeafTerm leafTerm = new SyntaxLeafTerm(CurrentToken.Term,
                        CurrentToken.StartPos, CurrentToken.EndPos);

                    AdvanceToken();

                    return leafTerm;

                case TokenKind.Number:
                    SyntaxLeafNumeric leafNumeric = new SyntaxLeafNumeric(CurrentToken.Value,
                        CurrentToken.StartPos, CurrentToken.EndPos);

                    AdvanceToken();

                    return leafNumeric;

                // Anything other than a term or number must open a parenthesis; otherwise
                // AssertSymbol throws with the current token, including EOF for input that ends
                // after an operator.
                default:
                    AssertSymbol("(");

                    AdvanceToken();

                    SyntaxNode node = Expression();

                    AssertSymbol(")");

                    AdvanceToken();

                    return node;
            }
        }

        #endregion
    }
}
