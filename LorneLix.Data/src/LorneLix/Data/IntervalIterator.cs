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
            // Counts both ends inclusively, like Iterator<T>: equal bounds give 1; otherwise the
            // slots strictly between, walking toward end, plus 2 for start and end.
            if (_equalityComparer.Equals(start, end))
                return 1;
            var slots = end.IntervalEnd < start.IntervalEnd ? this.PreviousAsEnumerable(start) : this.NextAsEnumerable(start);
            return slots.TakeWhile(i => !_equalityComparer.Equals(i, end)).Count() + 2;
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
