/*
 * Equatable setting key: a string Id within an ISettingCategory.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace lornelix.Settings
{
    public interface ISettingKey : IEquatable<ISettingKey>
    {
        string Id { get; }
        ISettingCategory Category { get; }
    }
}
