/*
 * A self-typed interval that can step to the next and previous interval of its own type.
 */
namespace LorneLix.Data
{
	public interface IInterval<TInterval> : IInterval
	where TInterval : IInterval<TInterval>
	{
		TInterval Next();
		TInterval Previous();
	}
}
