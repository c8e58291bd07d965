/*
 * Creates security builders, either blank or seeded from existing information, resolves account
 * names to IIdentity objects, and offers three preset ISecurityInformation values for private or
 * public access.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;

namespace lornelix.Security
{
    public interface ISecurityInformationBuilderFactory
    {
        ISecurityInformationBuilder GetBuilder();
        ISecurityInformationBuilder GetBuilder(ISecurityInformation securityInformation);

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        IIdentity GetCurrentIdentity();

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        IIdentity GetEveryoneIdentity();

        bool IsValidIdentity(string accountName);
        /// <summary>
        /// Try form of GetIdentity: the bool result says whether the lookup worked, and the
        /// identity comes back through the out parameter.
        /// </summary>
        bool TryGetIdentity(string accountName, out IIdentity identity);
        IIdentity GetIdentity(string accountName);

        ISecurityInformation PrivateReadWriteAccess { get; }
        ISecurityInformation PublicReadWriteAccess { get; }
        ISecurityInformation PublicReadAccess { get; }
    }
}
