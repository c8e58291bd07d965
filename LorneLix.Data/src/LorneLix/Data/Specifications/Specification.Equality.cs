namespace LorneLix.Data.Specifications
{
    public abstract partial class Specification<T>
    {
        /// <summary>
        /// Same as <see cref="object.Equals(object)" /> unless a specification overrides it; the leaf
        /// specifications compare their rule, the rest compare by reference.
        /// </summary>
        public virtual bool Equals(ISpecification<T> other)
        {
            return Equals((object)other);
        }
    }
}
