namespace LorneLix.Data.Specifications
{
  /// <summary>
  ///   Specification visitor.
  /// </summary>
  public interface ISpecificationVisitor<T>
  {
    /// <summary>
    /// Called with the specification that accepted this visitor.
    /// </summary>
    void Visit(ISpecification<T> visitable);
  }
}
