/*
 * A visitor that receives a specification through Visit, matching ISpecification.Accept.
 */
namespace lornelix.Data.Specifications
{
	public interface ISpecificationVisitor<T>
	{
		void Visit(ISpecification<T> visitable);
	}
}
