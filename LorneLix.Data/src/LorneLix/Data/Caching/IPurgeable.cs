/*
 * Declares purges of old or unused entries at a given time, plus purging everything.
 */
using System;

namespace LorneLix.Data.Caching
{
  public interface IPurgeable
  {
    void PurgeOld(DateTimeOffset currentPointInTime);

    void PurgeUnused(DateTimeOffset currentPointInTime);

    void PurgeAll();
  }
}
