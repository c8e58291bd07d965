/*
 * An object exposing an identifier of the generic type TId.
 */
namespace lornelix.Data
{
	public interface IIDentifiable<TId>
	{
		TId Id { get; }
	}
}
