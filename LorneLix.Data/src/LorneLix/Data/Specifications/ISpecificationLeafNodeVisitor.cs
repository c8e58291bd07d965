namespace LorneLix.Data.Specifications
{
    /// <summary>
    /// A visitor that the logical connectives (And, Or, Not) pass straight on to their operands, so
    /// it is only called with the leaf specifications.
    /// </summary>
    public interface ISpecificationLeafNodeVisitor<T> : ISpecificationVisitor<T>
    {
    }
}
