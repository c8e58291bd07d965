using System;

namespace LorneLix.Data
{
	/// <summary>
	/// Supports IIdentity with a dynamic interval. Useful for certain optimization scenarios. Ensure that .Equals does not test the Interval for equality.
	/// </summary>
	public interface IIdentityWithInterval<T, TInterval> : IIdentity<T>, IEquatable<IIdentityWithInterval<T, TInterval>> where TInterval : IInterval
	{
		TInterval Interval { get; }
	}
}
