namespace lornelix.Caching
{
    using System;
    using System.Collections.Generic;
#if WP8 || NETFX_CORE || NET45
    using System.Linq;
#endif
    public static class InternCache
    {
        static List<Action> _compactActions = new List<Action>();
        internal static void RegisterCompactAllParticipant(Action compactCache)
        {
            lock (_compactActions)
            {
                _compactActions.Add(compactCache);
            }
        }

        public static void CompactAll()
        {
            Action[] cacheCompactories;
            lock (_compactActions)
            {
                cacheCompactories = _compactActions.ToArray();
            }

            foreach (var compact in cacheCompactories)
            {
                compact();
            }
        }
    }
}
