namespace LorneLix
{
    /// <summary>
    /// Combines the hash codes of several values into one; a null value counts as 0.
    /// </summary>
    public static class HashCodeHelper
    {
        public static int ComputeHashCode(params object[] values)
        {
            if (values == null)
                return 0;

            var hashCodes = new int[values.Length];
            for (var i = 0; i < values.Length; i++)
                hashCodes[i] = values[i]?.GetHashCode() ?? 0;

            return CombineHashCodes(hashCodes);
        }

        public static int CombineHashCodes(params int[] hashCodes)
        {
            unchecked
            {
                var hash = 17;
                foreach (var hashCode in hashCodes)
                    hash = hash * 31 + hashCode;
                return hash;
            }
        }
    }
}
