/*
 * Gives the current time as local Now and UtcNow offsets.
 */
namespace lornelix
{
    using System;
    public interface ISystemClock
    {
        DateTimeOffset Now { get; }
        DateTimeOffset UtcNow { get; }
    }
}
