namespace LorneLix.Data
{
    using System.Collections.Generic;
    using System.Linq;

    [System.Obsolete("Use an IIntervalFactory<TInterval> instead")]
    public class IntervalIterator<TInterval> : IIterator<TInterval>
        where TInterval : IInterval<TInterval>
    {
        private readonly EqualityComparer<TInterval> _equalityComparer;

        public IntervalIterator(EqualityComparer<TInterval> equalityComparer)
        {
            _equalityComparer = equalityComparer;
        }

        public int GetCountBetween(TInterval start, TInterval end)
        {
            // Counts slots strictly before end, then adds 2 for start and end, so it never
            // finishes if end is never reached.
            return this.NextAsEnumerable(start).TakeWhile(i => !_equalityComparer.Equals(i, end)).Count() + 2;
        }

        public TInterval GetNext(TInterval current)
        {
            return current.Next();
        }

        public TInterval GetPrevious(TInterval current)
        {
            return current.Previous();
        }
    }
}
