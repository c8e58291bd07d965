/*
 * Declares member-less marker attributes for the nullability of values and collection items, for
 * purity and for public API. AttributeUsage.All allows any target, and by default each may appear
 * once per target and is inherited.
 */
using System;

namespace LorneLix.Annotations.CodeQuality
{
    // Code-quality annotations read by analysis tools only; they carry no behaviour.

    [AttributeUsage(AttributeTargets.All)]
    public sealed class NotNullAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class CanBeNullAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class ItemNotNullAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class ItemCanBeNullAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PureAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PublicAPIAttribute : Attribute { }
}
