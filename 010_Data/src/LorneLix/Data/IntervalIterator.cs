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
            var ret = this.NextAsEnumerable(start).TakeWhile(i => !_equalityComparer.Equals(i, end)).Count() + 2;

            return ret;
        }

        public TInterval GetNext(TInterval current)
        {
            var next = current.Next();
            return next;
        }

        public TInterval GetPrevious(TInterval current)
        {
            var previous = current.Previous();
            return previous;
        }
    }
}
