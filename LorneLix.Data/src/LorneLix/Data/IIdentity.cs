using System;

namespace LorneLix.Data
{
	/// <summary>
	/// Adds Generic Equatable Typing along with a strongly typed identity.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public interface IIdentity<T> : IIdentity, IEquatable<IIdentity<T>>
	{
		T Id { get; }
	}
}
