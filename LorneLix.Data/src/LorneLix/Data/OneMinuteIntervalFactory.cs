using System;
using System.Runtime.Serialization;
using System.Security.Principal;
using lornelix.Caching;
using lornelix.Comparers;

namespace lornelix.Data
{
    /// <summary>
    /// The contract name and namespace are part of the wire format; renaming them breaks existing
    /// serialized data.
    /// </summary>
    [DataContract(Name = "OneMinuteInterval", Namespace = "lornelix.DataContracts")]
	public class OneMinuteInterval : Interval<OneMinuteInterval>, IEquatable<OneMinuteInterval>, IObjectReference
	{
        private class OneMinuteIntervalFactory : IIntervalFactory<OneMinuteInterval>
		{
            /// <summary>
            /// Gets the period.
            /// </summary>
            /// <value>
            /// The period.
            /// </value>
            public TimeSpan Period
            {
                get { return _IntervalDuration; }
            }

			/// <summary>
			/// Gets the next.
			/// </summary>
			/// <param name="current">The current.</param>
			/// <returns></returns>
			public OneMinuteInterval GetNext(OneMinuteInterval current)
			{
				return current.Next();
			}

			/// <summary>
			/// Gets the previous.
			/// </summary>
			/// <param name="current">The current.</param>
			/// <returns></returns>
			public OneMinuteInterval GetPrevious(OneMinuteInterval current)
			{
				return current.Previous();
			}

			/// <summary>
			/// Creates the specified date.
			/// </summary>
			/// <param name="date">The date.</param>
			/// <returns></returns>
			public OneMinuteInterval Create(DateTimeOffset date)
			{
				return OneMinuteInterval.Get(date);
			}

			/// <summary>
			/// Gets the count between.
			/// </summary>
			/// <param name="start">The start.</param>
			/// <param name="end">The end.</param>
			/// <returns></returns>
			public int GetCountBetween(OneMinuteInterval start, OneMinuteInterval end)
			{
                // Counts whole periods between the two ends, truncated toward zero; it is negative
                // when end is before start.
                return (int)((end.intervalEndField - start.intervalEndField).Ticks / _IntervalDuration.Ticks);
			}
		}

		public static readonly IIntervalFactory<OneMinuteInterval> FactoryInstance = new OneMinuteIntervalFactory();

		/// <summary>
		/// Must stay a static field initialised before use, since the factory and every constructor
		/// depend on it.
		/// </summary>
		private static readonly TimeSpan _IntervalDuration = TimeSpan.FromMinutes(1);

		/// <summary>
		/// Gets the specified time.
		/// </summary>
		/// <param name="time">The time.</param>
		/// <returns></returns>
		public static OneMinuteInterval Get(DateTimeOffset time)
		{
			// Instances are interned so equal times share one object; the proxy comparer finds a
			// cached interval by time without building a new one first.
			return InternCache<OneMinuteInterval>.GetReferenceByProxy(time, comparer, t => InternCache<OneMinuteInterval>.GetReference(new OneMinuteInterval(t)));
		}

		/// <summary>
		/// This comparer is declared after Get but is only read at call time, once static
		/// initialisation has finished.
		/// </summary>
		private static readonly Interval.IntervalDateTimeOffsetEqualityComparer comparer = new Interval.IntervalDateTimeOffsetEqualityComparer();

		/// <summary>
		/// Initializes a new instance of the <see cref="OneMinuteInterval" /> class.
		/// </summary>
		/// <param name="pointInTime">The point in time.</param>
		public OneMinuteInterval(DateTimeOffset pointInTime) :
			base(FactoryInstance, _IntervalDuration, pointInTime)
		{
		}

		/// <summary>
		/// Returns whether the <paramref name="other" /> is equal to the current
		/// <see cref="IInterval" />.
		/// </summary>
		/// <param name="other">An object to compare with this object.</param>
		/// <returns>
		/// True if the specified object is equal to the current object; 
		/// otherwise false.
		/// </returns>
		public bool Equals(OneMinuteInterval other)
		{
			if ((object)this == other)
			{
				return true;
			}

			if ((object)other == null)
			{
				return false;
			}

			// Exact equality compares offset as well as instant, so the same moment written with a
			// different offset is not equal.
			if (!intervalEndField.EqualsExact(other.intervalEndField))
			{
				return false;
			}	
			
			return true;
		}

		/// <summary>
		/// Get the real object from an <see cref="T:System.Runtime.Serialization.ObjectReference"/>.
		/// </summary>
		/// <remarks>
		/// Implement this method to return a non-<see cref="T:System.Runtime.Serialization.Formatters.ObjectReference"/> object.
		/// The object returned by this method is returned to the context of which the <see cref="T:System.Runtime.Serialization.Formatters.ObjectReference"/> 
		/// is an object reference.
		/// </remarks>
		/// <param name="context">An <see cref="T:System.Runtime.Serialization.StreamingContext"/> containing the source and destination of the serialized stream associated with <see cref="T:System.Runtime.Serialization.Formatters.ObjectReference"/>.</param>
		/// <returns>
		/// A replacement object.
		/// </returns>
		/// <exception cref="T:System.Runtime.Serialization.SerializationException">The real object cannot be located.</exception>
		public object GetRealObject(StreamingContext context)
		{
			// Deserialization swaps the new copy for the interned instance, keeping reference
			// equality valid across serialization.
			return Get(intervalEndField);
		}
	}
}
