/*
 * Mutable side of security information: edit the AccessRules list, then Build produces an
 * ISecurityInformation; Factory gives access to identities.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;

namespace lornelix.Security
{
    public interface ISecurityInformationBuilder
    {
        ISecurityInformation Build();
        IList<IdentityAccessRule> AccessRules { get; }
        ISecurityInformationBuilderFactory Factory { get; }
    }
}
