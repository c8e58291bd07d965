using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using LorneLix.Data;

#region Lornelix Usings

using System.CodeDom.Compiler;

#endregion

// Contract classes for interfaces that are generally public.
namespace LorneLix.Data
{
    /// <summary>
    /// <see cref="IInterval"/> Contract.
    /// </summary>
    [GeneratedCode("Marked as GeneratedCode to prevent code analysis from complaining.", "0")]
    public abstract class IIntervalContract<TInterval> : IInterval<TInterval>
        where TInterval : class, IInterval<TInterval>
    {
        #region Explicit Interface Implementation

        /// <summary>
        /// Gets the <see cref="IInterval"/> <see cref="System.TimeSpan"/> Period.
        /// </summary>
        /// <returns>
        /// The <see cref="System.TimeSpan"/>.
        /// </returns>
        /// <value>
        /// The Period.
        /// </value>
        TimeSpan IInterval.Period {
            get {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Gets <see cref="IInterval"/> <see cref="System.DateTimeOffset"/> Interval Start.
        /// </summary>
        /// <returns>
        /// The <see cref="System.DateTimeOffset"/>.
        /// </returns>
        /// <value>
        /// The Interval start.
        /// </value>
        DateTimeOffset IInterval.IntervalStart
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Gets <see cref="IInterval"/> <see cref="System.DateTimeOffset"/> Interval End.
        /// </summary>
        /// <returns>
        /// The <see cref="System.DateTimeOffset"/>.
        /// </returns>
        /// <value>
        /// The Interval end.
        /// </value>
        DateTimeOffset IInterval.IntervalEnd
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The next.
        /// </summary>
        /// <returns>The T.</returns>
        TInterval IInterval<TInterval>.Next()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The previous.
        /// </summary>
        /// <returns>The T.</returns>
        TInterval IInterval<TInterval>.Previous()
        {
            throw new NotImplementedException();
        }

        int IComparable<IInterval>.CompareTo(IInterval other)
        {
            throw new NotImplementedException();
        }

        int IComparable.CompareTo(Object obj)
        {
            throw new NotImplementedException();
        }
        #endregion

    }
}
