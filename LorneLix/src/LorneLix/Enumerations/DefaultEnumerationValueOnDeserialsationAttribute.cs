/*
 * Marker attribute with no members, allowed at most once per field.
 */
using System;

namespace LorneLix.Enumerations
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class DefaultEnumerationValueOnDeserialsationAttribute : Attribute
    {
    }
}
