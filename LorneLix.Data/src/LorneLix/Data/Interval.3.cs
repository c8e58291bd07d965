using System;
using System.Collections.Generic;

using lornelix.Data;
namespace lornelix.Data {
    using System.Runtime.Serialization;



    /// <summary>
    /// The interval.
    /// </summary>
    /// <typeparam name="TInterval">
    /// </typeparam>
    [DataContract(Name = "Interval", Namespace = "lornelix.DataContracts")]
    public abstract class Interval<TInterval> : Interval, IIterable<TInterval>
        where TInterval : Interval<TInterval>
    {
        /// <summary> The next.</summary>
        protected WeakReference NextWeakReference;

        /// <summary> The previous.</summary>
        protected WeakReference PreviousWeakReference;

        /// <summary> The factory backing field.</summary>
        protected readonly IIntervalFactory<TInterval> factoryBackingField;

        /// <summary>
        /// Initializes a new instance of the <see cref="Interval{TInterval}"/> class.
        /// </summary>
        /// <param name="factory">
        /// The factory.
        /// </param>
        /// <param name="period">
        /// The period.
        /// </param>
        /// <param name="interval">
        /// The interval.
        /// </param>
        public Interval(IIntervalFactory<TInterval> factory, TimeSpan period, Interval interval)
            : base(period, interval) {
                this.factoryBackingField = factory;
                this.PreviousWeakReference = new WeakReference(null);
                this.NextWeakReference = new WeakReference(null);
            }


        /// <summary>
        /// Initializes a new instance of the <see cref="Interval{TInterval}"/> class.
        /// </summary>
        /// <param name="factory">
        /// The factory.
        /// </param>
        /// <param name="period">
        /// The period.
        /// </param>
        /// <param name="time">
        /// The time.
        /// </param>
        public Interval(IIntervalFactory<TInterval> factory, TimeSpan period, DateTimeOffset time)
            : base(period, time) {
                this.factoryBackingField = factory;
                this.PreviousWeakReference = new WeakReference(null);
                this.NextWeakReference = new WeakReference(null);
            }

        /// <summary>
        /// The next.
        /// </summary>
        /// <returns>
        /// The T.
        /// </returns>
        public virtual TInterval Next() {
            // Neighbours are held weakly, so linked slots do not keep each other alive; a
            // collected target is simply rebuilt.
            TInterval result = this.NextWeakReference.Target as TInterval;
            if (result != null) { return result; }
            // Steps from the end time by one period and lets the factory map it to a slot, which
            // for the cached factory returns the shared instance.
            result = this.factoryBackingField.Create(this.intervalEndField.AddTicks(this.PeriodTicks));
            this.NextWeakReference = new WeakReference(result);
            return result;
        }

        /// <summary>
        /// The previous.
        /// </summary>
        /// <returns>
        /// The T.
        /// </returns>
        public virtual TInterval Previous() {
            TInterval result = this.PreviousWeakReference.Target as TInterval;
            if (result != null) { return result; }
            // Stepping back one period from the end lands inside the previous slot, which Create
            // resolves to that slot.
            result = this.factoryBackingField.Create(this.intervalEndField.AddTicks(-this.PeriodTicks));
            this.PreviousWeakReference = new WeakReference(result);
            return result;
        }

        /// <summary>
        /// Gets the itterator.
        /// </summary>
        public IIntervalFactory<TInterval> Itterator {
            get { return this.factoryBackingField; }
        }


        /// <summary>
        /// The offset by.
        /// </summary>
        /// <param name="offset">
        /// The offset.
        /// </param>
        /// <returns>
        /// The T.
        /// </returns>
        public virtual TInterval OffsetBy(Int32 offset) {
            // Zero returns this instance unchanged; each step goes through the factory, so cost
            // grows with the size of the offset.
            TInterval result = (TInterval)(this as Interval);
            Func<TInterval, TInterval> next;
            if (offset > 0) {
                next = this.factoryBackingField.GetNext;
                for (int i = 0; i < offset; i++) {
                    result = next(result);
                }
            } else {
                next = this.factoryBackingField.GetPrevious;
                // A negative offset walks back one slot per step until the count reaches it.
                for (int i = 0; i > offset; i--) {
                    result = next(result);
                }

            }
            return result;
        }

        /// <summary>
        /// The next as enumerable.
        /// </summary>
        /// <returns>
        /// The System.Collections.Generic.IEnumerable`1[T -> TInterval].
        /// </returns>
        public virtual IEnumerable<TInterval> NextAsEnumerable() {

            // Lazy and endless, and begins at the neighbour, not at this slot; callers must limit
            // it with Take or similar.
            TInterval current = (TInterval)(this as Interval);
            while (true) {
                current = this.factoryBackingField.GetNext(current);
                yield return current;
            }
            // ReSharper disable once FunctionNeverReturns
        }

        /// <summary>
        /// The previous as enumerable.
        /// </summary>
        /// <returns>
        /// The System.Collections.Generic.IEnumerable`1[T -> TInterval].
        /// </returns>
        public virtual IEnumerable<TInterval> PreviousAsEnumerable() {
            TInterval current = (TInterval)(this as Interval);
            while (true) {
                current = this.factoryBackingField.GetPrevious(current);
                yield return current;
            }
            // ReSharper disable once FunctionNeverReturns
        }

        /// <summary>
        /// The get all intervals between.
        /// </summary>
        /// <param name="start">
        /// The start.
        /// </param>
        /// <param name="end">
        /// The end.
        /// </param>
        /// <returns>
        /// The System.Collections.Generic.IEnumerable`1[T -> TInterval].
        /// </returns>
        public IEnumerable<TInterval> GetAllIntervalsBetween(DateTimeOffset start, DateTimeOffset end) {

            // Checked only when enumeration begins, as iterator bodies run lazily.
            if (start > end) { throw new ArgumentException("start must not be after end"); }

            var current = (TInterval)(this as Interval);
            // The instance only supplies the factory; the sequence starts at the slot holding
            // start.
            current = this.factoryBackingField.Create(start);
            yield return current;
            // Continues while the slot ends before end, so the slot containing end is included and
            // at least one slot is always yielded.
            while (current.IntervalEnd < end) {
                current = current.Itterator.GetNext(current);
                yield return current;
            }
        }


        /// <summary>
        /// The get all intervals between.
        /// </summary>
        /// <param name="start">
        /// The start.
        /// </param>
        /// <param name="end">
        /// The end.
        /// </param>
        /// <returns>
        /// The System.Collections.Generic.IEnumerable`1[T -> TInterval].
        /// </returns>
        public static IEnumerable<TInterval> GetAllIntervalsBetween(TInterval start, TInterval end) {            

            var current = start;
            yield return current;
            // Always yields start, even when start comes after end; the loop stops once the
            // current slot compares equal to or past end.
            while (current.CompareTo(end) < 0) {
                current = current.Itterator.GetNext(current);
                yield return current;
            }
        }



        /// <summary>
        /// The itteration count between.
        /// </summary>
        /// <param name="other">
        /// The other.
        /// </param>
        /// <returns>
        /// The System.Int32.
        /// </returns>
        public int ItterationCountTo(TInterval other) {
            // Truncates toward zero and is negative when other comes earlier; slots starting 15
            // minutes apart with a 5 minute period give 3.
            return (int)((other.IntervalStart -IntervalStart).Ticks / this.Period.Ticks);
        }
    }
}
