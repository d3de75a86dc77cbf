using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace ACE.ReportGui
{
  static class Extensions
  {
    /// <summary>
    /// Moves items in place so bound views see Move notifications, not a reset. Each item is
    /// looked up among those not yet placed, so equal items do not undo the order.
    /// </summary>
    public static void Sort<T>(this ObservableCollection<T> collection) where T : IComparable
    {
      var sorted = collection.OrderBy(x => x).ToList();

      for (int i = 0; i < sorted.Count(); i++)
        collection.Move(i + collection.Skip(i).ToList().IndexOf(sorted[i]), i);
    }
  }
}
