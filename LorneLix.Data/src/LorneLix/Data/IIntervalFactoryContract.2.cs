using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using lornelix.Data;

#region Lornelix Usings

using System.CodeDom.Compiler;

#endregion

// Contract classes for interfaces that are generally public.
namespace lornelix.Data
{
    /// <summary>
    /// <see cref="IIntervalFactory"/> Contract.
    /// </summary>
    /// <typeparam name="TInterval">
    /// The TInterval.
    /// </typeparam>
    [GeneratedCode("Marked as GeneratedCode to prevent code analysis from complaining.", "0")]
    public abstract class IIntervalFactoryContract<TInterval> : IIntervalFactory<TInterval>
        where TInterval : IInterval
    {

        #region Explicit Interface Implementation

        /// <summary>
        /// Gets the Period.
        /// </summary>
        /// <value>
        /// The Period.
        /// </value>
        public TimeSpan Period {
            get {
                Contract.Ensures(Contract.Result<TimeSpan>() != null);
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Returns the number of Intervals between start and end.
        /// </summary>
        /// <param name="start">
        /// The start.
        /// </param>
        /// <param name="end">
        /// The end.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "<Pending>")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "<Pending>")]
        public int GetCountBetween(TInterval start, TInterval end) {
            Contract.Ensures(Contract.Result<int>() >= 0);
            Contract.Requires(start.CompareTo(end) <= 0);
            throw new NotImplementedException();
        }

        /// <summary>
        /// The create.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns>The TInterval.</returns>
        TInterval IIntervalFactory<TInterval>.Create(DateTimeOffset date)
        {
            Contract.Ensures(Contract.Result<TInterval>() != null);
            throw new NotImplementedException();
        }

        /// <summary>
        /// Represents a <see cref="IIntervalFactory"/> <see cref="IIterator"/> GetNext.
        /// </summary>
        /// <param name="current">
        /// The current.
        /// </param>
        /// <returns>
        /// The <see cref="TInterval"/>.
        /// </returns>
        TInterval IIterator<TInterval>.GetNext(TInterval current)
        {
            Contract.Ensures(Contract.Result<TInterval>() != null);
            throw new NotImplementedException();
        }

        /// <summary>
        /// Represents a <see cref="IIntervalFactory"/> <see cref="IIterator"/> GetPrevious .
        /// </summary>
        /// <param name="current">
        /// The current.
        /// </param>
        /// <returns>
        /// A <see cref="TInterval"/>.
        /// </returns>
        TInterval IIterator<TInterval>.GetPrevious(TInterval current)
        {
            Contract.Ensures(Contract.Result<TInterval>() != null);
            throw new NotImplementedException();
        }
        #endregion

    }
}
