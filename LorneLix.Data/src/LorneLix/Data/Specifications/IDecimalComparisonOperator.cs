namespace LorneLix.Data.Specifications
{
    /// <summary>
    /// Comparison operators over nullable decimals, as used by the decimal specifications.
    /// </summary>
    public interface IDecimalComparisonOperator : IComparisonOperator<decimal?>
    {
    }
}
