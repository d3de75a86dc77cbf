using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace ACE.InformantAPI
{
  /// <summary>
  /// Reads messages from a byte stream given in chunks of any size. A frame runs from "{" to the
  /// matching "}", braces counted outside quotes; the state is kept between Parse calls, so a
  /// message or a UTF-8 character may be split between chunks. Each frame is decoded as UTF-8
  /// and parsed as the MetaItem classes build it. Whitespace between frames is skipped, other
  /// bytes there are reported through IncompleteRequest, as is a frame that does not parse.
  /// Both callbacks run inside Parse.
  /// </summary>
  public class InformantProtocol
  {
    public Action<InformantMsg> CompleteMessage { get; set; }

    public Action<string> IncompleteRequest { get; set; }

    public void Parse(byte[] chunk)
    {
      foreach (byte b in chunk)
      {
        if (fDepth == 0 && b != '{')
        {
          if (b != ' ' && b != '\t' && b != '\r' && b != '\n')
            fStray.Add(b);
          continue;
        }
        if (fDepth == 0)
          ReportStray();
        fFrame.Add(b);
        if (b == '"')
          fInQuote = !fInQuote;
        else if (!fInQuote && b == '{')
          fDepth++;
        else if (!fInQuote && b == '}' && --fDepth == 0)
        {
          string text = Encoding.UTF8.GetString(fFrame.ToArray());
          fFrame.Clear();
          Deliver(text);
        }
      }
      ReportStray();
    }

    private void ReportStray()
    {
      if (fStray.Count == 0)
        return;
      string text = Encoding.UTF8.GetString(fStray.ToArray());
      fStray.Clear();
      IncompleteRequest?.Invoke(text);
    }

    private void Deliver(string text)
    {
      InformantMsg msg;
      try
      {
        msg = ParseMessage(text);
      }
      catch (Exception e) when (e is FormatException || e is OverflowException || e is InformantMsg.BadArg)
      {
        IncompleteRequest?.Invoke(text);
        return;
      }
      CompleteMessage?.Invoke(msg);
    }

    // frame = "{" header "~" list "}"; header = "[" ident "~" value *("~" value) "]"
    private InformantMsg ParseMessage(string text)
    {
      fText = text;
      fPos = 0;
      InformantMsg msg = new InformantMsg();
      Expect('{');
      Expect('[');
      msg.MessageType = ParseIdent();
      Expect('~');
      msg.MessageStatus = ParseValue().ToString();
      while (Skip('~'))
        msg.AddVarValue(ParseValue());
      Expect(']');
      Expect('~');
      msg.Data = ParseItem() as MetaList;
      Expect('}');
      if (msg.Data == null || Next() != '\0')
        throw new FormatException();
      return msg;
    }

    // item = [ident] "{" ... "}" / "(" ... ")" / "[" ... "]" / value
    private MetaItem ParseItem()
    {
      char c = Next();
      if (c == '{')
        return ParseList("");
      if (c == '(')
        return ParseKeyValues();
      if (c == '[')
        return ParseValues();
      if (IsIdentStart(c))
      {
        string word = ParseIdent();
        if (Next() == '{')
          return ParseList(word);
        return new Identifier(word);
      }
      return ParseValue();
    }

    private MetaList ParseList(string name)
    {
      MetaList list = new MetaList(name);
      Expect('{');
      if (Next() != '}')
        do
          list.Add(ParseItem());
        while (Skip('~'));
      Expect('}');
      return list;
    }

    // pair = (ident / literal) "=" value
    private KeyValueList ParseKeyValues()
    {
      KeyValueList list = new KeyValueList();
      Expect('(');
      if (Next() != ')')
        do
        {
          string key = Next() == '"' ? ParseLiteral() : ParseIdent();
          Expect('=');
          list[key] = ParseValue();
        }
        while (Skip('~'));
      Expect(')');
      return list;
    }

    private ValueList ParseValues()
    {
      ValueList list = new ValueList();
      Expect('[');
      if (Next() != ']')
        do
          list.Add(ParseValue());
        while (Skip('~'));
      Expect(']');
      return list;
    }

    // value = literal / num / ident
    private VarValue ParseValue()
    {
      char c = Next();
      if (c == '"')
        return new Literal(ParseLiteral());
      if (c == '-' || IsDigit(c))
        return ParseNum();
      return new Identifier(ParseIdent());
    }

    // literal = '"' *(any char but '"' / '""') '"'
    private string ParseLiteral()
    {
      Expect('"');
      StringBuilder result = new StringBuilder();
      while (true)
      {
        if (fPos >= fText.Length)
          throw new FormatException();
        char c = fText[fPos++];
        if (c == '"')
        {
          if (fPos >= fText.Length || fText[fPos] != '"')
            return result.ToString();
          fPos++;
        }
        result.Append(c);
      }
    }

    // num = ["-"] 1*DIGIT ["." 1*DIGIT]
    private Num ParseNum()
    {
      int start = fPos;
      if (fText[fPos] == '-')
        fPos++;
      Digits();
      if (fPos < fText.Length && fText[fPos] == '.')
      {
        fPos++;
        Digits();
        return new Num(double.Parse(fText.Substring(start, fPos - start), CultureInfo.InvariantCulture));
      }
      return new Num(int.Parse(fText.Substring(start, fPos - start), CultureInfo.InvariantCulture));
    }

    private void Digits()
    {
      int start = fPos;
      while (fPos < fText.Length && IsDigit(fText[fPos]))
        fPos++;
      if (fPos == start)
        throw new FormatException();
    }

    // ident = (ALPHA / "_") *(ALPHA / DIGIT / "_")
    private string ParseIdent()
    {
      if (!IsIdentStart(Next()))
        throw new FormatException();
      int start = fPos;
      while (fPos < fText.Length && (IsIdentStart(fText[fPos]) || IsDigit(fText[fPos])))
        fPos++;
      return fText.Substring(start, fPos - start);
    }

    private static bool IsIdentStart(char c)
    {
      return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || c == '_';
    }

    private static bool IsDigit(char c)
    {
      return c >= '0' && c <= '9';
    }

    /// <summary>
    /// Skips whitespace and returns the next character, or '\0' at the end of the text.
    /// </summary>
    private char Next()
    {
      while (fPos < fText.Length && char.IsWhiteSpace(fText[fPos]))
        fPos++;
      return fPos < fText.Length ? fText[fPos] : '\0';
    }

    private bool Skip(char c)
    {
      if (Next() != c)
        return false;
      fPos++;
      return true;
    }

    private void Expect(char c)
    {
      if (!Skip(c))
        throw new FormatException();
    }

    private List<byte> fFrame = new List<byte>();
    private List<byte> fStray = new List<byte>();
    private int fDepth;
    private bool fInQuote;
    private string fText;
    private int fPos;
  }
}
