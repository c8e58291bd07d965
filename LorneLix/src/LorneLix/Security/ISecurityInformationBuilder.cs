/*
 * Defines an editable list of identity access rules that Build turns into an ISecurityInformation,
 * plus the factory the builder came from.
 */
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.CodeDom.Compiler;

namespace lornelix.Security  {
  public interface ISecurityInformationBuilder {
    ISecurityInformation Build();

    IList<IdentityAccessRule> AccessRules { get; }

    ISecurityInformationBuilderFactory Factory { get; }
  }
}
