using System.CodeDom.Compiler;
using System.Diagnostics.Contracts;
using LorneLix.Data.Specifications.Visitors;

namespace LorneLix.Data.Specifications
{
    [GeneratedCode("Marked as GeneratedCode to prevent code analysis from complaining.", "0")]
    [ContractClassFor(typeof(ISpecificationVisitor<>))]
    public abstract class ISpecificationVisitorContract<T> : ISpecificationVisitor<T>
    {
        void ISpecificationVisitor<T>.Visit(ISpecification<T> visitable)
        {
            throw new System.NotImplementedException();
        }
    }
}
