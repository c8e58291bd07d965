/*
 * Adds navigation to the interval base: a slot can step to a neighbour, jump by an offset, stream
 * neighbours lazily, or list every slot covering a span. New slots come from the injected factory.
 * Neighbours found by Next and Previous are held in weak references, so repeated steps can reuse
 * them while the collector can still reclaim them. NextAsEnumerable and PreviousAsEnumerable never
 * end, so callers must bound them, for example with Take.
 */
namespace LorneLix.Data
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract(Name = "Interval", Namespace = "lornelix.DataContracts")]
    public abstract class Interval<TInterval> : Interval, IInterval<TInterval> where TInterval : Interval<TInterval>
    {
        /// <summary>
        /// Holds the following slot weakly. Its Target reads null once the slot is collected, and
        /// Next then recreates it through the factory.
        /// </summary>
        protected WeakReference NextWeakReference;

        protected WeakReference PreviousWeakReference;

        /// <summary>
        /// Every neighbour instance comes from this factory; the day and five-minute factories
        /// route Create through Get.
        /// </summary>
        protected readonly IIntervalFactory<TInterval> factoryBackingField;

        public Interval(IIntervalFactory<TInterval> factory, TimeSpan period, Interval interval) : base(period, interval)
        {
            if (factory == null)
            {
                throw new ArgumentNullException("factory");
            }

            if (interval == null)
            {
                throw new ArgumentNullException("interval");
            }

            this.factoryBackingField = factory;
            // Empty weak references let Next and Previous read Target without checking the fields
            // for null.
            this.PreviousWeakReference = new WeakReference(null);
            this.NextWeakReference = new WeakReference(null);
        }

        public Interval(IIntervalFactory<TInterval> factory, TimeSpan period, DateTimeOffset time) : base(period, time)
        {
            if (factory == null)
            {
                throw new ArgumentNullException("factory");
            }

            this.factoryBackingField = factory;
            this.PreviousWeakReference = new WeakReference(null);
            this.NextWeakReference = new WeakReference(null);
        }

        public virtual TInterval Next()
        {
            var next = this.NextWeakReference.Target as TInterval;
            if ((next != null))
            {
                return next;
            }

            // The next slot's end is this end plus one period, for example 10:05 + 5 minutes =
            // 10:10, and Create maps that time to its slot.
            next = this.factoryBackingField.Create(intervalEndField.AddTicks(PeriodTicks));
            this.NextWeakReference = new WeakReference(next);

            return next;
        }

        public virtual TInterval Previous()
        {
            var previous = this.PreviousWeakReference.Target as TInterval;
            if (previous != null)
            {
                return previous;
            }

            // The previous slot's end is this end minus one period, which is also this slot's
            // start.
            previous = this.factoryBackingField.Create(intervalEndField.AddTicks(-PeriodTicks));
            this.PreviousWeakReference = new WeakReference(previous);

            return previous;
        }

        public IIntervalFactory<TInterval> Itterator
        {
            get { return factoryBackingField; }
        }

        /// <summary>
        /// Steps one slot at a time through the factory, so the cost grows with the size of offset.
        /// An offset of zero returns this instance, and an offset of -2 calls GetPrevious twice.
        /// </summary>
        public virtual TInterval OffsetBy(int offset)
        {
            TInterval current = (TInterval)this;

            Func<TInterval, TInterval> iterate;
            if (offset > 0)
            {
                iterate = this.factoryBackingField.GetNext;
                for (int i = 0; i < offset; i++)
                {
                    current = iterate(current);
                }
            }
            else
            {
                iterate = this.factoryBackingField.GetPrevious;
                for (int i = 0; i > offset; i--)
                {
                    current = iterate(current);
                }
            }

            return current;
        }

        /// <summary>
        /// The first value is the slot after this one, and the sequence is lazy and endless.
        /// </summary>
        public virtual IEnumerable<TInterval> NextAsEnumerable()
        {
            var interval = (TInterval)this;
            for (;;)
            {
                interval = this.factoryBackingField.GetNext(interval);
                yield return interval;
            }
        }

        public virtual IEnumerable<TInterval> PreviousAsEnumerable()
        {
            var interval = (TInterval)this;
            for (;;)
            {
                interval = this.factoryBackingField.GetPrevious(interval);
                yield return interval;
            }
        }

        /// <summary>
        /// Yields the slot Create derives from start, then keeps stepping while the current slot
        /// ends before end. This includes the slot reaching end, and gives a single slot when start
        /// equals end. As an iterator, the argument check runs only when enumeration begins.
        /// </summary>
        public IEnumerable<TInterval> GetAllIntervalsBetween(DateTimeOffset start, DateTimeOffset end)
        {
            if (start > end)
            {
                throw new ArgumentException("start must not be after end");
            }

            var current = this.factoryBackingField.Create(start);
            yield return current;
            while (current.IntervalEnd < end)
            {
                current = current.Itterator.GetNext(current);
                yield return current;
            }
        }

        /// <summary>
        /// Includes both the start and the end intervals 
        /// </summary>
        public static IEnumerable<TInterval> GetAllIntervalsBetween(TInterval start, TInterval end)
        {
            // CompareTo orders by end and then by start. If start already compares at or after
            // end, only start is yielded.
            var current = start;
            yield return current;
            while (current.CompareTo(end) < 0)
            {
                current = current.factoryBackingField.GetNext(current);
                yield return current;
            }
        }

        /// <summary>
        /// Divides the difference between the two starts by this slot's period, truncating. Day
        /// slots two days apart give 2, and the result is negative when other is earlier.
        /// </summary>
        public int ItterationCountTo(TInterval other)
        {
            var totalTime = (other.IntervalStart - this.IntervalStart);
            return (int)(totalTime.Ticks / this.Period.Ticks);
        }
    }
}
