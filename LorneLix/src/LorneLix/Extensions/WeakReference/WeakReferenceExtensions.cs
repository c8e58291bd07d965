namespace LorneLix.Extensions.WeakReference
{
    public static class WeakReferenceExtensions
    {
        /// <summary>
        /// True, with the target, while the target is alive and of type T.
        /// </summary>
        public static bool TryGetValue<T>(this System.WeakReference reference, out T value)
        {
            if (reference.Target is T target)
            {
                value = target;
                return true;
            }
            value = default;
            return false;
        }
    }
}
