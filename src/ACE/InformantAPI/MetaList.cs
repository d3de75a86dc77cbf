using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ACE.InformantAPI
{
  /// <summary>
  /// Ordered list of items with an optional name; wire form Name{item~item}.
  /// </summary>
  public class MetaList : MetaItem, IEnumerable<MetaItem>
  {
    public MetaList() : this("")
    {
    }

    public MetaList(string name)
    {
      Name = name;
      fItems = new List<MetaItem>();
    }

    public string Name { get; set; }

    public void Add(MetaItem item)
    {
      fItems.Add(item);
    }

    /// <summary>
    /// Null when the index is out of range.
    /// </summary>
    public MetaItem this[int index]
    {
      get
      {
        if (index < 0 || index >= fItems.Count)
          return null;
        return fItems[index];
      }
    }

    public int Length()
    {
      return fItems.Count;
    }

    public override string Build()
    {
      return Name + "{" + string.Join("~", fItems.Select(item => item.Build())) + "}";
    }

    public IEnumerator<MetaItem> GetEnumerator()
    {
      return fItems.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    private List<MetaItem> fItems;
  }
}
