/*
 * Items whose Build result defaults to their ToString text.
 */
using System;

namespace ACE.InformantAPI
{
  public class MetaItem
  {
    public virtual String Build()
    {
      return ToString();
    }
  }
}
