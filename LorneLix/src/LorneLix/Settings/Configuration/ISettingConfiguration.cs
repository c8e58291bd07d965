using System;
using lornelix.Security;

namespace lornelix.Settings.Configuration
{
    /// <summary>
    /// The configuration resolved for a key. The indexer returns extended properties set through
    /// WithExtendedProperty.
    /// </summary>
    public interface ISettingConfiguration
    {
        ISettingConverter Converter { get; }
        SettingScope Scope { get; }
        Func<string> GetScopeId { get; }
        object this[string key] { get; }
        /// <summary>
        /// Runs after scoping, because the transformation depends on the scope information.
        /// </summary>
        Func<ISecurityInformation, ISecurityInformation> TransformSecurityInformation { get; }    // this is a transform step as we need the scope information.
    }
}
