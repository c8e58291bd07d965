/*
 * Keeps the latest two temporal values without mutation. Update returns the same object when the
 * new value equals Current; otherwise it returns a new pair whose Previous is the old Current. A
 * pair made with the parameterless constructor starts with both values set to Empty.
 */
using System;

namespace LorneLix.Data
{
    [Serializable]
    public class EmptyTemporalValueException : ApplicationException
    {
        private const string message = "TemporalValue is empty.";

        public EmptyTemporalValueException()
            : base(message)
        {
        }
    }

    public class TemporalValues<T>
    {
        public TemporalValues()
        {
            Previous = TemporalValue<T>.Empty;
            Current = TemporalValue<T>.Empty;
        }

        public TemporalValues(TemporalValue<T> previous, TemporalValue<T> current)
        {
            this.Previous = previous;
            this.Current = current;
        }


        public TemporalValue<T> Previous { get; private set; }
        public TemporalValue<T> Current { get; private set; }

        public TemporalValues<T> Update(TemporalValue<T> current)
        {
            // current must not be null, since Equals is called on it.
            if(current.Equals(this.Current)) return this;

            return new TemporalValues<T>(this.Current, current);
        }
    }
}
