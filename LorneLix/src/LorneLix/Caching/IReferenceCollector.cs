/*
 * Disposable store: get-or-add an instance paired with an int, and list pairs by type.
 */
using System;
using System.Collections.Generic;

namespace LorneLix.Caching
{
    public interface IReferenceCollector : IDisposable
    {
        ValueTuple<T, int> GetExistingOrAdd<T>(T instance);
        HashSet<ValueTuple<T, int>> GetAll<T>();
    }
}
