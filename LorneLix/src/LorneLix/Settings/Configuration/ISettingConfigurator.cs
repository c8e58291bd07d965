using System;
using System.Diagnostics.CodeAnalysis;
using lornelix.Security;

namespace lornelix.Settings.Configuration
{
    /// <summary>
    /// Fluent configuration: each call returns the configurator so calls can be chained.
    /// </summary>
    public interface ISettingConfigurator
    {
        /// <summary>
        /// Sets the converter to be used to covert a type to a string and back.
        /// </summary>
        /// <param name="converter">The type to convert to and from</param>
        ISettingConfigurator WithConverter(ISettingConverter converter);

        /// <summary>
        /// Only one scope applies. Enterprise scope carries an id; the user and store scopes do
        /// not.
        /// </summary>
        ISettingConfigurator EnterpriseScoped(string id);
        ISettingConfigurator UserScoped();
        ISettingConfigurator SettingStoreScoped();

        ISettingConfigurator WithExtendedProperty(string key, object value);

        ISettingConfigurator WithSecurityInformationTransformation(Func<ISecurityInformation, ISecurityInformation> transformSecurityInformation);
    }
}
