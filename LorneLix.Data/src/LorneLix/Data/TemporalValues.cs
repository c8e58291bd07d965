using System;

namespace lornelix.Data
{
	/// <typeparam name="T"></typeparam>
	public class TemporalValues<T>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TemporalValues&lt;T&gt;"/> class.
		/// </summary>
		public TemporalValues()
		{
			// Both slots start empty, so deltas on a new instance treat them as zero.
			Previous = TemporalValue<T>.Empty;
			Current = TemporalValue<T>.Empty;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TemporalValues&lt;T&gt;"/> class.
		/// </summary>
		/// <param name="previous">The previous.</param>
		/// <param name="current">The current.</param>
		public TemporalValues(TemporalValue<T> previous, TemporalValue<T> current)
		{
			Previous = previous;
			Current = current;
		}

		/// <summary>
		/// Gets the previous.
		/// </summary>
		/// <value>The previous.</value>
		public TemporalValue<T> Previous { get; private set; }

		/// <summary>
		/// Gets the current.
		/// </summary>
		/// <value>The current.</value>
		public TemporalValue<T> Current { get; private set; }

		/// <summary>
		/// Updates the specified current.
		/// </summary>
		/// <param name="current">The current.</param>
		public TemporalValues<T> Update(TemporalValue<T>  current)
		{
			// An unchanged current value returns the same instance, so the previous value is not
			// overwritten by a repeat.
			if (current.Equals(Current))
			{
				return this;
			}

			// The instance is immutable; an update shifts current into previous and returns a new
			// pair.
			return new TemporalValues<T>(Current, current);
		}
	}
}
