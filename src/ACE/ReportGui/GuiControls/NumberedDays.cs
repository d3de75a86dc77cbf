/*
 * Parses day-of-month sets such as "1-2,3,5-8,10" and expands them into day numbers. The
 * constructor first has TimeTokenizer turn the whole string into a token list that always ends in
 * one EOF token. The recursive-descent methods TP and TPRest then walk that list through
 * CurrentPos, adding one SingleTimePeriodNode or DualTimePeriodNode per comma-separated item to
 * TimePeriodList. Parsing must stop exactly on EOF or the constructor throws, so a built instance
 * holds at least one period. DayList expands the periods, and ToString rejoins the token texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ACE.ReportGui.GuiControls
{
  public class NumberedDays
  {
    // Numbered Day set notation is a recursive-descent BNF grammar that has the
    // following form:
    // 1-2,3,5-8,10
    // where numbers are between 1-31 (days), separated by commas and dashes
    private List<TimePeriodNode> TimePeriodList;
    private TimeTokenizer Tokenizer;

    public NumberedDays(string data)
    {
      TimePeriodList = new List<TimePeriodNode>();
      Tokenizer = new TimeTokenizer(data);
      CurrentPos = 0;
      // Empty input yields only the EOF token, so TP fails its first assertion and throws "Illegal
      // syntax".
      TP();
      // Rejects text the grammar stops short of: for "1 2", TP accepts 1, TPRest sees no comma and
      // returns, and the current token is still "2" rather than EOF.
      AssertToken(TimeTokenKind.EOF);
    }

    public override string ToString()
    {
      return BuildString();
    }

    /// <summary>
    /// Expands every period into day numbers, with ranges inclusive, then sorts and drops repeats;
    /// "3,1-2,2" collects 3,1,2,2, sorts to 1,2,2,3 and returns 1,2,3.
    /// </summary>
    public List<int> DayList()
    {
      List<int> outList = new List<int>();
      foreach (TimePeriodNode tpn in TimePeriodList)
      {
        // Get a list of all day numbers in scheduled day specification
        if (tpn is SingleTimePeriodNode)
        {
          // Single Day specification. e.g. '1'
          SingleTimePeriodNode sp = tpn as SingleTimePeriodNode;
          if (sp.TimeSpec is TimeDaySpecification)
          {
            TimeDaySpecification sd = sp.TimeSpec as TimeDaySpecification;
            outList.Add(sd.Day);
          }
        }
        else
        {
          // Dual Day specification. e.g '1-5'
          DualTimePeriodNode dp = tpn as DualTimePeriodNode;
          if (dp.TimeSpecFrom is TimeDaySpecification)
          {
            TimeDaySpecification start = dp.TimeSpecFrom as TimeDaySpecification;
            TimeDaySpecification end = dp.TimeSpecTo as TimeDaySpecification;
            for (int index = start.Day; index <= end.Day; index++)
            {
              outList.Add(index);
            }
          }
        }
      }
      // Sorting before Distinct keeps the result ascending, since Distinct keeps the order of
      // first occurrences.
      outList.Sort();
      return outList.Distinct().ToList();
    }

    private string BuildString()
    {
      StringBuilder outString = new StringBuilder();
      // The tokenizer skips whitespace and the EOF token has empty text, so " 1 - 3 " comes back
      // as "1-3".
      foreach (TimeToken token in Tokenizer.TokenizedData)
      {
        outString.Append(token.Value);
      }
      return outString.ToString();
    }

    #region Helper Methods
    /// <summary>
    /// Index into Tokenizer.TokenizedData of the token the parser is currently examining.
    /// </summary>
    private int CurrentPos { get; set; }

    private TimeToken CurrentToken
    {
      get { return Tokenizer.TokenizedData[CurrentPos]; }
    }

    private TimeToken NextToken
    {
      get
      {
        if (Tokenizer.TokenizedData[CurrentPos].Kind != TimeTokenKind.EOF)
        {
          int index = CurrentPos + 1;
          while (Tokenizer.TokenizedData[index].Kind != TimeTokenKind.EOF)
          {
            index++;
          }
          return Tokenizer.TokenizedData[index];
        }
        return Tokenizer.TokenizedData[CurrentPos];
      }
    }

    private void AdvanceToken()
    {
      // Stops on the final EOF token, so CurrentToken never indexes past the list however often TP
      // advances.
      if (Tokenizer.TokenizedData[CurrentPos].Kind != TimeTokenKind.EOF)
      {
        CurrentPos++;
      }
    }

    private void AssertToken(TimeTokenKind kind)
    {
      if (CurrentToken.Kind != kind)
      {
        // Syntax errors throw a plain Exception, while out-of-range day numbers throw
        // ArgumentException from AssertValidTime.
        throw new Exception("Illegal syntax");
      }
    }

    #endregion

    #region Recursive-Descent BNF Methods
    // TP = TimeUnit [ '-' TimeUnit ]
    private void TP()
    {
      AssertToken(TimeTokenKind.TimeUnit);
      // The day value is range-checked before the next token is examined; "0" or "32" throws
      // ArgumentException.
      TimeSpecification tsFrom = AssertValidTime(CurrentToken.Value);
      AdvanceToken();
      if (CurrentToken.Kind == TimeTokenKind.Symbol && CurrentToken.Value == "-")
      {
        AdvanceToken();
        AssertToken(TimeTokenKind.TimeUnit);
        TimeSpecification tsTo = AssertValidTime(CurrentToken.Value);
        AdvanceToken();
        // Ranges must strictly ascend: "5-8" passes, while "5-5" and "8-5" throw "Illegal time
        // interval".
        if (!tsFrom.IsLessThan(tsTo))
        {
          throw new Exception("Illegal time interval");
        }
        TimePeriodList.Add(new DualTimePeriodNode(tsFrom, tsTo));
      }
      else
      {
        TimePeriodList.Add(new SingleTimePeriodNode(tsFrom));
      }
      // Each further comma-separated item adds one more level of TP/TPRest recursion.
      TPRest();
    }

    // TPRest = ',' TP | Epsilon
    private void TPRest()
    {
      // Anything other than a comma ends the list and leaves that token for the constructor's EOF
      // check.
      if (CurrentToken.Kind == TimeTokenKind.Symbol && CurrentToken.Value == ",")
      {
        AdvanceToken();
        TP();
      }
    }

    private TimeSpecification AssertValidTime(string p)
    {
      int i;
      // TryParse accepts leading zeros, so "07" becomes day 7; a digit run too long for int fails
      // TryParse and also throws.
      if (int.TryParse(p, out i) && i >= 1 && i <= 31)
      {
        return new TimeDaySpecification(p);
      }
      throw new ArgumentException();
    }
    #endregion
  }

  internal abstract class TimePeriodNode
  {
    protected TimePeriodNode()
    { }
  }

  internal class SingleTimePeriodNode : TimePeriodNode
  {
    public TimeSpecification TimeSpec { get; set; }

    public SingleTimePeriodNode(TimeSpecification spec)
    {
      TimeSpec = spec;
    }
  }

  internal class DualTimePeriodNode : TimePeriodNode
  {
    public TimeSpecification TimeSpecFrom { get; set; }
    public TimeSpecification TimeSpecTo { get; set; }

    public DualTimePeriodNode(TimeSpecification from, TimeSpecification to)
    {
      TimeSpecFrom = from;
      TimeSpecTo = to;
    }
  }

  internal abstract class TimeSpecification
  {
    protected TimeSpecification()
    { }

    public abstract bool IsLessThan(TimeSpecification ts);
  }

  internal class TimeDaySpecification : TimeSpecification
  {
    public TimeDaySpecification(string sDay)
    {
      // Parse cannot fail here because AssertValidTime builds this only after TryParse succeeded
      // on the same text.
      Day = int.Parse(sDay);
    }

    public int Day { get; private set; }

    public override bool IsLessThan(TimeSpecification ts)
    {
      TimeDaySpecification tsDay = ts as TimeDaySpecification;
      return Day < tsDay.Day;
    }
  }

  /// <summary>
  /// Tokenizes the entire input inside the constructor, so the parser works only on the finished
  /// TokenizedData list.
  /// </summary>
  internal class TimeTokenizer
  {
    /// <summary>
    /// Sentinel that LA returns past the end; a NUL character inside the data is read the same way
    /// and ends tokenizing there.
    /// </summary>
    private const char EOF = '\0';
    private int pos;
    /// <summary>
    /// Start of the token being read; CreateToken(kind) takes the text from here up to pos.
    /// </summary>
    private int savePos;

    public List<TimeToken> TokenizedData { get; private set; }

    private char[] symbolChars = { '-', ',' };

    public TimeTokenizer(string data)
    {
      if (data == null)
      {
        throw new ArgumentNullException("data");
      }
      Data = data;
      Reset();
      TokenizedData = new List<TimeToken>();

      TimeToken token;
      do
      {
        token = Next();
        TokenizedData.Add(token);
      }
      while (token.Kind != TimeTokenKind.EOF);
    }

    private string Data { get; set; }

    private void Reset()
    {
      pos = 0;
      savePos = 0;
    }

    /// <summary>
    /// Looks count characters ahead without moving pos, returning EOF once beyond the string.
    /// </summary>
    private char LA(int count)
    {
      if (pos + count >= Data.Length)
      {
        return EOF;
      }
      return Data[pos + count];
    }

    /// <summary>
    /// Has no bounds check; each caller consumes only after LA(0) returned a non-EOF character.
    /// </summary>
    private char Consume()
    {
      char value = Data[pos];
      pos++;
      return value;
    }

    private TimeToken CreateToken(TimeTokenKind kind, string value)
    {
      return new TimeToken(kind, value);
    }

    private TimeToken CreateToken(TimeTokenKind kind)
    {
      string value = Data.Substring(savePos, pos - savePos);
      return new TimeToken(kind, value);
    }

    // Calculate and return the next token in the Data stream
    private TimeToken Next()
    {
      char c;
      while (true)
      {
        c = LA(0);

        switch (c)
        {
          case EOF:
            return CreateToken(TimeTokenKind.EOF, string.Empty);

          case '0':
          case '1':
          case '2':
          case '3':
          case '4':
          case '5':
          case '6':
          case '7':
          case '8':
          case '9':
            return ReadTimeUnit();

          // Whitespace is consumed without producing a token, so neither the parser nor ToString
          // sees it.
          case ' ':
          case '\t':
          case '\n':
          case '\r':
            Consume();
            continue;
        }

        if (IsSymbol(c))
        {
          StartRead();
          Consume();
          return CreateToken(TimeTokenKind.Symbol);
        }

        // Any other character becomes a one-character Unknown token, which no grammar rule
        // accepts, so parsing throws.
        StartRead();
        Consume();
        return CreateToken(TimeTokenKind.Unknown);
      }
    }

    private void StartRead()
    {
      savePos = pos;
    }

    /// <summary>
    /// Reads the longest run of digits as one token; "123" is a single TimeUnit that
    /// AssertValidTime later rejects as out of range.
    /// </summary>
    private TimeToken ReadTimeUnit()
    {
      StartRead();
      Consume();
      while (true)
      {
        char c = LA(0);
        if (Char.IsDigit(c))
        {
          Consume();
        }
        else
        {
          break;
        }
      }
      return CreateToken(TimeTokenKind.TimeUnit);
    }

    private bool IsSymbol(char c)
    {
      for (int i = 0; i < symbolChars.Length; i++)
      {
        if (symbolChars[i] == c)
        {
          return true;
        }
      }
      return false;
    }
  }

  /// <summary>
  /// Immutable pair of token kind and source text; EOF tokens carry an empty string.
  /// </summary>
  internal class TimeToken
  {
    private string value;
    private TimeTokenKind kind;

    public TimeToken(TimeTokenKind kind, string value)
    {
      this.kind = kind;
      this.value = value;
    }

    public TimeTokenKind Kind
    {
      get { return kind; }
    }

    public string Value
    {
      get { return value; }
    }
  }
}
