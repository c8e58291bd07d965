using System;
using System.Diagnostics.CodeAnalysis;

namespace lornelix.Settings
{
    /// <summary>
    /// Represents a token of exclusive rights to access a setting's value or
    /// to set a setting's value in a strictly sequential format. Prevents 
    /// simultaneous access of a shared resources and possible resulting systems
    /// errors. Locks are added to correct specific synchronization pitfalls 
    /// occurring when multiple threads of execution are created and accessing
    /// the same resource.
    /// </summary>
    public interface ISettingLockToken<T> : IDisposable
    {
        /// <summary>
        /// The key this lock was taken for. Dispose the token to give up the lock.
        /// </summary>
        ISettingKey<T> Key { get; }
        SettingLockInfo SettingLockInfo { get; }
    }
}
