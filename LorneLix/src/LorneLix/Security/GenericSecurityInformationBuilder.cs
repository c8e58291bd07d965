/*
 * Holds an editable list of identity access rules for a setting and turns it into a
 * GenericSecurityInformation. When it starts from existing security information, it copies every
 * rule except the current identity's. Build then always appends the current identity with
 * ReadWrite rights, so that user keeps edit and delete access and appears once after a round trip
 * through ToBuilder and Build.
 */
using System.Collections.Generic;
using System.Security.Principal;
using System.Diagnostics.CodeAnalysis;
using System;

namespace lornelix.Security {
  public sealed class GenericSecurityInformationBuilder : ISecurityInformationBuilder {
    private readonly GenericSecurityInformationBuilderFactory _factory;

    /// <summary>
    /// Takes the inspected object as its only argument, the form a debugger type proxy needs, and
    /// uses a new default factory.
    /// </summary>
    private GenericSecurityInformationBuilder(GenericSecurityInformation securityInformation) : this(new GenericSecurityInformationBuilderFactory(), securityInformation) {
    }

    private readonly IdentityNameComparer _identityNameComparer = new IdentityNameComparer();

    internal GenericSecurityInformationBuilder(GenericSecurityInformationBuilderFactory factory) {
      _factory = factory;
      AccessRules = new List<IdentityAccessRule>();
    }

    internal GenericSecurityInformationBuilder(GenericSecurityInformationBuilderFactory factory, GenericSecurityInformation securityInformation) : this(factory) {
      // Runs after the chained constructor has created AccessRules, which ParseSettingSecurity
      // fills.
      ParseSettingSecurity(securityInformation);
    }

    [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
    [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    private void ContractInvariantMethod() {
    }

    public ISecurityInformationBuilderFactory Factory {
      get {
        return _factory;
      }
    }

    public ISecurityInformation Build() {
      var rights = new List<GenericSecurityAccessRightsInformation>();

      if ( AccessRules != null ) {
        foreach ( IdentityAccessRule rule in AccessRules ) {
          var name = rule.Identity.Name;
          // Only the name is kept: each identity is replaced by a new GenericIdentity of the same
          // name.
          rights.Add(new GenericSecurityAccessRightsInformation(new GenericIdentity(name), rule.Rights));
        }
      }

      IIdentity identity =_factory.GetCurrentIdentity();
      //We will always add the current user as allowed to delete or edit.
      rights.Add(new GenericSecurityAccessRightsInformation(new GenericIdentity(identity.Name), AccessRights.ReadWrite));

      return new GenericSecurityInformation(_factory, rights);
    }

    private void ParseSettingSecurity(GenericSecurityInformation securityInfo) {
      IIdentity currentIdentity = _factory.GetCurrentIdentity();

      foreach ( GenericSecurityAccessRightsInformation info in securityInfo.Rights ) {
        var rights = info.Rights;
        
        // Name matching is left to IdentityNameComparer; matching entries are dropped because
        // Build re-adds the current identity.
        if(!_identityNameComparer.Equals(info.Identity, currentIdentity)) {
          //Add the IdentityAccessRule as normal.
          var baseRule = new IdentityAccessRule(info.Identity, rights);
          AccessRules.Add(baseRule);
        }
      }
    }

    public IList<IdentityAccessRule> AccessRules { get; private set; }
  }
}
