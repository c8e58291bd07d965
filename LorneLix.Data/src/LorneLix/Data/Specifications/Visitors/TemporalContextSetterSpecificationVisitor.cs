namespace LorneLix.Data.Specifications.Visitors
{
    /// <summary>
    /// Applies a fixed temporal context to all specifications that implement
    /// ITemporal in the tree of specifications.
    /// </summary>
    public class TemporalContextSetterSpecificationVisitor<T> : ISpecificationLeafNodeVisitor<T>
    {
        public TemporalContextSetterSpecificationVisitor(TemporalContext context)
        {
            this.Context = context;
        }

        public TemporalContext Context { get; private set; }

        /// <summary>
        /// Non-temporal specifications are skipped. The same context instance is assigned to every
        /// temporal leaf.
        /// </summary>
        public void Visit(ISpecification<T> visitable)
        {
            var temporalSpecification = visitable as ITemporal;

            if (temporalSpecification != null)
            {
                temporalSpecification.Context = Context;
            }
        }
    }
}
