using System;
using System.ComponentModel.DataAnnotations;

namespace LorneLix.Data
{
    /// <summary>
    /// Represents a base utility class for comparing DataDateRange<T> instances
    /// </summary>
    public abstract class DataDateRangeBase<T>
        : IDataDateRange<T>
    {
        public abstract T Data { get; }
        public abstract DateTimeOffset Start { get; }
        public abstract DateTimeOffset End { get; }

        /// <summary>
        /// Compares the start, and end, and then Data of this, and ensures Data implements System.IComparable<T> or System.IComparable
        /// </summary>
        public int CompareTo(object obj)
        {
            // Anything that is null or a different runtime type sorts before this range, so a
            // mixed-type sort never throws here.
            if (obj == null || obj.GetType() != GetType())
            {
                return 1;
            }

            return CompareTo((IDataDateRange<T>)obj);
        }

        /// <summary>
        /// Compares the start, and end, and then Data of this, and ensures Data implements System.IComparable<T> or System.IComparable
        /// </summary>
        public int CompareTo(IDataDateRange<T> other)
        {
            if (other == null)
            {
                return 1;
            }

            // Order is start, then end, then Data; two ranges with equal start and end fall back
            // to the attached value.
            var result = Start.CompareTo(other.Start);
            if (result == 0)
            {
                result = End.CompareTo(other.End);
            }
            // If T implements neither comparable interface, equal start and end compare as 0
            // whatever the Data holds.
            if(result == 0)
            {
                // if the data is IComparable<T>
                if (typeof(IComparable<T>).IsAssignableFrom(typeof(T)))
                {
                    result = ((IComparable<T>)Data).CompareTo(other.Data);
                }
                else if (typeof(IComparable).IsAssignableFrom(typeof(T)))
                {
                    result = ((IComparable) Data).CompareTo(other.Data);
                }
            }

            return result;
        }

        /// <summary>
        /// Compares this to the parameter.  Uses the following rules in relation to the start and end range
        /// -1 is not in the range
        ///  0 contains the value
        /// 1 is not in the range
        /// </summary>
        public int CompareTo(DateTimeOffset other)
        {
            // The range is half-open: Start is inside and End is outside. An instant before Start
            // gives 1 and an instant at or after End gives -1, so the sign says which way the
            // range lies from the instant.
            if (other < Start)
            {
                return 1;
            }
            else if (other >= End)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Compares the start, and end, and then Data of this, and ensures Data implements System.IComparable<T> or System.IComparable
        /// </summary>
        public int CompareTo(IDateRange other)
        {
            if (other == null)
            {
                return 1;
            }

            // Any IDateRange that is not a DataDateRangeBase<T> throws InvalidCastException here
            // rather than comparing.
            var typedOther = (DataDateRangeBase<T>)other;

            var result = Start.CompareTo(typedOther.Start);
            if (result == 0)
            {
                result = End.CompareTo(typedOther.End);
            }
            if (result == 0)
            {
                // if the data is IComparable<T>
                if (typeof(IComparable<T>).IsAssignableFrom(typeof(T)))
                {
                    result = ((IComparable<T>)Data).CompareTo(typedOther.Data);
                }
                else if (typeof(IComparable).IsAssignableFrom(typeof(T)))
                {
                    result = ((IComparable)Data).CompareTo(typedOther.Data);
                }
            }

            return result;
        }
    }
}
