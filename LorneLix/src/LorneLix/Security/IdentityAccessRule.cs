/*
 * Pairs an identity with the access rights it is granted; both values are fixed at construction.
 */
using System.Security.Principal;
namespace lornelix.Security {
  public class IdentityAccessRule {
    public IdentityAccessRule(IIdentity identity, AccessRights rights) {
      Identity = identity;
      Rights = rights;
    }

    public IIdentity Identity { get; private set; }

    public AccessRights Rights { get; private set; }
  }
}
