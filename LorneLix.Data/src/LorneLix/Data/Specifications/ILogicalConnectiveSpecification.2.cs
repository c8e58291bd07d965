/*
 * A logical connective that compares its precedence with another and gives a natural-language
 * form.
 */
namespace lornelix.Data.Specifications
{
	public interface ILogicalConnectiveSpecification
	{
		bool HasLogicalPrecedence(ILogicalConnectiveSpecification other);
		string NaturalLanguageConnective { get; }
	}
}
