/*
 * Reports the machine's current local and UTC time, read anew on each access.
 */
using System;

namespace LorneLix
{
    public class SystemClock : ISystemClock
    {
        public DateTimeOffset Now => DateTimeOffset.Now;

        public DateTimeOffset UtcNow => DateTimeOffset.UtcNow;
    }
}
