/*
 * Immutable key-plus-elements group that implements IGrouping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LorneLix.Data.Linq
{
  [Obsolete("Moved to lornelix.core int the lornelix.Linq namespace.")]
  public sealed class Grouping<TKey, TElement> : IGrouping<TKey, TElement>
  {
    private readonly TKey key;
    private readonly IEnumerable<TElement> elements;

    /// <summary>
    /// A null key is rejected. The elements sequence is stored as given, not copied, and is
    /// enumerated again each time the group is enumerated.
    /// </summary>
    public Grouping(TKey key, IEnumerable<TElement> elements)
    {
      if (key == null)
      {
        throw new ArgumentNullException("key");
      }

      if (elements == null)
      {
        throw new ArgumentNullException("elements");
      }

      this.key = key;
      this.elements = elements;
    }

    public TKey Key
    {
      get { return key; }
    }

    public IEnumerator<TElement> GetEnumerator()
    {
      return elements.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }
}
