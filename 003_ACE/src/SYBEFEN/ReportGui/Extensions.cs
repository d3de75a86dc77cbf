using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace ACE.ReportGui
{
  static class Extensions
  {
    /// <summary>
    /// Moves items in place so bound views see Move notifications, not a reset.
    /// </summary>
    public static void Sort<T>(this ObservableCollection<T> collection) where T : IComparable
    {
      var sorted = collection.OrderBy(x => x).ToList();

      for (int i = 0; i < sorted.Count(); i++)
        collection.Move(collection.IndexOf(sorted[i]), i);
    }
  }
}
