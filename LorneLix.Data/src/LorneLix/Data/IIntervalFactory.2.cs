/*
 * Builds intervals of one type from a date, exposes their Period, and extends IIterator over that
 * type.
 */
using System;
using lornelix.Data;

namespace lornelix.Data
{
    public interface IIntervalFactory<TInterval> : IIterator<TInterval>
        where TInterval : IInterval
    {
        TInterval Create(DateTimeOffset date);
        TimeSpan Period { get; }
    }
}
