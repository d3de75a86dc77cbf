/*
 * Keeps VarValue items in the order they are added and serializes them for the wire: each value's
 * Build output is joined with "~" inside square brackets. The indexer, Count and enumeration all
 * read the same backing list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ACE.InformantAPI
{
  /// <summary>
  /// Flat list of values; wire form [value~value].
  /// </summary>
  public class ValueList : MetaItem, IEnumerable<VarValue>
  {
    public ValueList()
    {
      fValues = new List<VarValue>();
    }

    public int Count
    {
      get
      {
        return fValues.Count;
      }
    }

    public VarValue this[int index]
    {
      get
      {
        return fValues[index];
      }
    }

    public void Add(VarValue value)
    {
      fValues.Add(value);
    }

    public override string Build()
    {
      // Two values that build "a" and "b" give "[a~b]"; an empty list gives "[]".
      return "[" + string.Join("~", fValues.Select(value => value.Build())) + "]";
    }

    public IEnumerator<VarValue> GetEnumerator()
    {
      return fValues.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    private List<VarValue> fValues;
  }
}
