using System;

namespace LorneLix.Enumerations
{
    /// <summary>
    /// Marks an enumeration field that is reached only by name: GetAll and parsing skip it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class ExplicitAccessOnlyAttribute : Attribute
    {
    }
}
