using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace ACE.InformantAPI
{
  /// <summary>
  /// A single value. ToString gives the raw value, Build the wire form (a quoted Literal, a bare
  /// Identifier or a Num).
  /// Conversions use the invariant culture.
  /// </summary>
  public abstract class VarValue : MetaItem
  {
    protected VarValue(string value)
    {
      fValue = value;
    }

    public override string ToString()
    {
      return fValue;
    }

    public bool ToBool()
    {
      string value = fValue.ToLowerInvariant();
      return value == "1" || value == "true" || value == "yes";
    }

    public int ToInt()
    {
      if (fValue == "")
        return 0;
      return int.Parse(fValue, NumberStyles.Integer, CultureInfo.InvariantCulture);
    }

    public int ToInt(int defaultValue)
    {
      int result;
      if (int.TryParse(fValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
        return result;
      return defaultValue;
    }

    public double ToFloat()
    {
      if (fValue == "")
        return 0;
      return double.Parse(fValue, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    protected string fValue;
  }

  public class Literal : VarValue
  {
    public Literal(string value) : base(value)
    {
    }

    /// <summary>
    /// Quoted, with a quote inside written twice; that is the only escape.
    /// </summary>
    public override string Build()
    {
      return "\"" + fValue.Replace("\"", "\"\"") + "\"";
    }
  }

  public class Identifier : VarValue
  {
    public Identifier(string value) : base(value)
    {
    }

    public string Value
    {
      get
      {
        return fValue;
      }
    }

    /// <summary>
    /// A bare word; text that is not a valid word is written as a literal.
    /// </summary>
    public override string Build()
    {
      if (Regex.IsMatch(fValue, @"^[A-Za-z_][A-Za-z0-9_]*\z"))
        return fValue;
      return new Literal(fValue).Build();
    }
  }

  public class Num : VarValue
  {
    public Num(int value) : base(value.ToString(CultureInfo.InvariantCulture))
    {
    }

    /// <summary>
    /// Written in plain decimals, never with an exponent, as the grammar allows; a whole number
    /// has no decimal point.
    /// </summary>
    public Num(double value) : base(value.ToString("0.################", CultureInfo.InvariantCulture))
    {
    }

    public override string Build()
    {
      return fValue;
    }
  }
}
