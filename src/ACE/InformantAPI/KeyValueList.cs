using System.Collections.Generic;
using System.Linq;

namespace ACE.InformantAPI
{
  /// <summary>
  /// Keys and values in insertion order; wire form (key=value~key=value). A key that is not a
  /// bare word is written as a literal.
  /// </summary>
  public class KeyValueList : MetaItem
  {
    public KeyValueList()
    {
      AllowNonExistingKeys = true;
      fKeys = new List<string>();
      fValues = new Dictionary<string, VarValue>();
    }

    /// <summary>
    /// When true a missing key gives an empty value, otherwise KeyNotFoundException.
    /// </summary>
    public bool AllowNonExistingKeys { get; set; }

    public VarValue this[string key]
    {
      get
      {
        VarValue value;
        if (fValues.TryGetValue(key, out value))
          return value;
        if (AllowNonExistingKeys)
          return new Literal("");
        throw new KeyNotFoundException(key);
      }

      set
      {
        if (!fValues.ContainsKey(key))
          fKeys.Add(key);
        fValues[key] = value;
      }
    }

    public bool ContainsKey(string key)
    {
      return fValues.ContainsKey(key);
    }

    public override string Build()
    {
      return "(" + string.Join("~", fKeys.Select(key => new Identifier(key).Build() + "=" + fValues[key].Build())) + ")";
    }

    private List<string> fKeys;
    private Dictionary<string, VarValue> fValues;
  }
}
