/*
 * Equatable setting category identified by a string Id.
 */
using System.Diagnostics.CodeAnalysis;

namespace lornelix.Settings
{
    public interface ISettingCategory : System.IEquatable<ISettingCategory>
    {
        string Id { get; }
    }
}
