/*
 * Gives IPermission implementations a shared way to fail a demand. Derived classes supply the
 * copy, set, XML and demand members, and call ThrowSecurityException when a demand is refused.
 * That raises a SecurityException naming this permission and, where it can be found, the calling
 * assembly.
 */
using System;
using System.Reflection;
using System.Security.Policy;
using System.Security.Permissions;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Security.AccessControl;

namespace lornelix.Security {

  /// <summary>
  /// Base permission that ensures that the String permission 
  /// is handled properly.
  /// </summary>
  public abstract class BasePermission : IPermission {
    public abstract IPermission Copy();
    public abstract void Demand();
    public abstract IPermission Intersect(IPermission target);
    public abstract bool IsSubsetOf(IPermission target);
    public abstract IPermission Union(IPermission target);
    public abstract void FromXml(SecurityElement e);
    public abstract SecurityElement ToXml();

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    [SecurityCritical]
    protected void ThrowSecurityException() {
      AssemblyName assemblyName = null;
      Evidence evidence = null;
      try {
        // GetCallingAssembly reports the assembly of the method that called
        // ThrowSecurityException; evidence is attached only when that caller lives in a different
        // assembly from this class.
        Assembly assembly = Assembly.GetCallingAssembly();
        assemblyName = assembly.GetName();
        if ( assembly != Assembly.GetExecutingAssembly() ) {
          evidence = assembly.Evidence;
        }
      }
      catch ( Exception ) {
      }

      // This permission is passed as both the demanded and the denied permission.
      throw new SecurityException("", assemblyName, null, null, null,
        SecurityAction.Demand, this, this, evidence);
    }
  }
}
