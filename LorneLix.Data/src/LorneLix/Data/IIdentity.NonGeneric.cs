namespace LorneLix.Data
{
    /// <summary>
    /// The non-generic base of <see cref="IIdentity{T}" />: marks a type as an identity whatever the
    /// type of its id.
    /// </summary>
    public interface IIdentity
    {
    }
}
