/*
 * Extension methods that add a sequence of items to two- and three-key trees, deriving each key
 * from the item with the given extractor functions.
 */
using System;
using System.Collections.Generic;

namespace LorneLix.Collections
{
  public static class TreeExtensions
  {
    public static bool TryAddRange<TKeyPart1, TKeyPart2, TData, TLeafCollection>(this Tree<TKeyPart1, TKeyPart2, TData, TLeafCollection> tree, IEnumerable<TData> data, Func<TData, TKeyPart1> key1Extractor, Func<TData, TKeyPart2> key2Extractor) where TLeafCollection : IKeyedCollection<TKeyPart2, TData>
    {
      // Every item is tried even after a failure, because &= does not short-circuit. The result is
      // true only if each TryAdd succeeded, and true for an empty sequence.
      var success = true;
      foreach(var item in data)
        success &= tree.TryAdd(key1Extractor(item), key2Extractor(item), item);
      return success;
    }
    /// <summary>
    /// Same as the two-key overload, with a third key for the leaf collection.
    /// </summary>
    public static bool TryAddRange<TKeyPart1, TKeyPart2, TKeyPart3, TData, TLeafCollection>(this Tree<TKeyPart1, TKeyPart2, TKeyPart3, TData, TLeafCollection> tree, IEnumerable<TData> data, Func<TData, TKeyPart1> key1Extractor, Func<TData, TKeyPart2> key2Extractor, Func<TData, TKeyPart3> key3Extractor) where TLeafCollection : IKeyedCollection<TKeyPart3, TData>
    {
      var success = true;
      foreach (var item in data)
        success &= tree.TryAdd(key1Extractor(item), key2Extractor(item), key3Extractor(item), item);
      return success;
    }
  }
}
