using System.Security.Principal;
using System.Collections.Generic;

namespace lornelix.Security.Windows {
  /// <summary>
  /// Account names compare equal when they match directly under the string comparer, or when both
  /// resolve through a SID round trip to the same account name, so that for example a short name
  /// and its "MACHINE\name" form can match.
  /// </summary>
  public class AccountNameComparer : IEqualityComparer<string> {
    private readonly System.StringComparer _stringComparer;

    public AccountNameComparer() : this(System.StringComparer.OrdinalIgnoreCase) {
    }

    public AccountNameComparer(System.StringComparer stringComparer) {
      _stringComparer = stringComparer;
    }


    public bool Equals(string x, string y) {
      if ( x == y ) {
        return true;
      }
      if ( x == null ) {
        return false;
      }
      if ( y == null ) {
        return false;
      }
      // The direct match is tried first to avoid account lookups, which can be slow.
      if ( _stringComparer.Equals(x, y) ) {
        return true;
      }
      string qualifiedX = GetQualifiedAccountName(x);
      string qualifiedY = GetQualifiedAccountName(y);
      return _stringComparer.Equals(qualifiedX, qualifiedY);
    }


    /// <summary>
    /// Returns a hashcode for this instance.
    /// </summary>
    /// <param name="obj">The account name.</param>
    /// <returns>
    /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
    /// </returns>
    public int GetHashCode(string obj) {
      if ( obj == null ) {
        return 0;
      }

      // Hashes the resolved name so that names found equal by Equals through resolution also hash
      // equally.
      return _stringComparer.GetHashCode(GetQualifiedAccountName(obj));
    }


    /// <summary>
    /// Resolve the account name to one that can be compared correctly.
    /// </summary>
    /// <param name="accountName">Name of the account.</param>
    /// <returns>The raw account name if the account name can't be resolved or the fully qualified account name.</returns>
    private static string GetQualifiedAccountName(string accountName) {
// ReSharper disable RedundantAssignment
      string resolvedAccountName = accountName;
// ReSharper restore RedundantAssignment
      NTAccount currentAccount = new NTAccount(accountName);
      try {
        // Name to SID and back gives the standard form of the account name. Only
        // IdentityNotMappedException is caught, so other lookup failures reach the caller.
        currentAccount = (NTAccount)((SecurityIdentifier)currentAccount.Translate(typeof(SecurityIdentifier))).Translate(typeof(NTAccount));
        resolvedAccountName = currentAccount.Value;
      }
      catch ( IdentityNotMappedException ) {
        //Ignore not been able to resolve the identy name to ensure this method always returns a string.
      }
      return resolvedAccountName;
    }
  }
}
