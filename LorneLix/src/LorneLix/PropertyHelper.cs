/*
 * Reads a member's name, dotted access path, static type, attribute or DisplayAttribute
 * description from a lambda such as () => x.Name or o => o.Address.City. Every worker unwraps the
 * lambda body the same way: one UnaryExpression, such as the Convert node produced when a
 * value-type member is cast to object, is peeled to its operand. The result must then be a
 * MemberExpression, or an ArgumentException is thrown. The generic overloads only fix the delegate
 * shape and forward to workers taking a LambdaExpression. GetPropertyDescription builds on
 * GetAttribute, so both share its search of the accessed type followed by its interfaces.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;

namespace LorneLix
{
    public static class PropertyHelper
    {
        #region Lambda Expression Methods
        /// <summary>
        /// Gets the name of the property referred to by the provided expression.
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T>> expression)
        {
            return GetPropertyNameFromLambda(expression);
        }

        /// <summary>
        /// Gets the name of the property referred to by the provided expression.
        /// </summary>
        public static string GetPropertyName<T, TResult>(Expression<Func<T, TResult>> expression)
        {
            return GetPropertyNameFromLambda(expression);
        }

        private static string GetPropertyNameFromLambda(LambdaExpression lambda)
        {
            // Only one unary level is removed, so o => (object)o.Count works, but a doubly cast
            // body does not.
            var memberExpression = lambda.Body is UnaryExpression unaryExpression ? unaryExpression.Operand as MemberExpression : lambda.Body as MemberExpression;

            // Bodies that are method calls, constants or other non-member nodes land here, for
            // example () => Compute().
            if (memberExpression == null)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Property expression '{0}' did not provide a property name.", lambda));
            }

            // Only the last member is returned, so o => o.Address.City gives "City"; fields pass
            // too, since MemberExpression covers them.
            return memberExpression.Member.Name;
        }
        /// <summary>
        /// Gets the property-name chain of the property referred to by the provided expression.
        /// </summary>
        public static string GetPropertyNameChain<T, TResult>(Expression<Func<T, TResult>> expression)
        {
            return GetPropertyNameChainFromLambda(expression);
        }
        private static string GetPropertyNameChainFromLambda(LambdaExpression lambda)
        {
            var memberExpression = lambda.Body is UnaryExpression unaryExpression ? unaryExpression.Operand as MemberExpression : lambda.Body as MemberExpression;

            if (memberExpression == null)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Property expression '{0}' did not provide a property name.", lambda));
            }

            return GetPropertyNameChain(memberExpression);
        }
        private static string GetPropertyNameChain(MemberExpression memberExpression)
        {
            // Recurses while the inner expression is itself a member access, so o =>
            // o.Address.City yields "Address.City"; the lambda parameter ends the chain, and a
            // static member, whose Expression is null, yields just its own name.
            if (memberExpression.Expression?.NodeType == ExpressionType.MemberAccess)
            {
                // The cast cannot fail here because the node type was just checked to be
                // MemberAccess.
                return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", GetPropertyNameChain(memberExpression.Expression as MemberExpression), memberExpression.Member.Name);
            }
            else
            {
                return memberExpression.Member.Name;
            }
        }
        #endregion

        #region Attributes
        public static TAttribute GetAttribute<T, TAttribute>(Expression<Func<T>> expression) where TAttribute : Attribute
        {
            return GetAttribute<TAttribute>(expression);
        }

        /// <summary>
        /// With object as the result type, value-type members arrive wrapped in a Convert node,
        /// which the shared unwrap step removes.
        /// </summary>
        public static TAttribute GetAttribute<T, TAttribute>(Expression<Func<T, object>> expression) where TAttribute : Attribute
        {
            return GetAttribute<TAttribute>(expression);
        }

        public static TAttribute GetAttribute<TAttribute>(LambdaExpression lambda) where TAttribute : Attribute
        {
            var memberExpression = lambda.Body is UnaryExpression unaryExpression ? unaryExpression.Operand as MemberExpression : lambda.Body as MemberExpression;

            if (memberExpression == null)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Property expression '{0}' did not provide a property name.", lambda));
            }

            var propertyName = memberExpression.Member.Name;

            // The type of the instance actually accessed is preferred, so a member declared on a
            // base class is looked up through the derived type; static members fall back to their
            // declaring type.
            var parentType = memberExpression.Expression?.Type ?? memberExpression.Member.DeclaringType;

            var members = parentType.GetMember(propertyName);
            // GetMember can return several public members with the same name; only the first is
            // examined.
            if (members.Length > 0 && members[0] != null)
            {
                // Passing true also searches the members that this one overrides in base classes.
                var attributes = Attribute.GetCustomAttributes(members[0], typeof(TAttribute), true);
                if (attributes.Length > 0)
                {
                    return (TAttribute)attributes[0];
                }
            }

            // If the property isn't found on the concrete type, try to find it on any interfaces.
            var interfaces = parentType.GetInterfaces();

            // Interfaces are tried in the order GetInterfaces returns them, and the first
            // interface member carrying the attribute wins, so an attribute placed on an interface
            // declaration applies to the implementing class.
            foreach (var interfaceType in interfaces)
            {
                members = interfaceType.GetMember(propertyName);
                if (members.Length > 0)
                {
                    var attributes = Attribute.GetCustomAttributes(members[0], typeof(TAttribute), true);
                    if (attributes.Length > 0)
                    {
                        return (TAttribute)attributes[0];
                    }
                }
            }

            // Null when neither the type nor any interface supplies the attribute; callers must
            // check for it.
            return default;
        }
        #endregion

        #region  Property type methods
        public static Type GetPropertyType<T>(Expression<Func<T>> expression)
        {
            return GetPropertyTypeFromLambda(expression);
        }

        public static Type GetPropertyType<T, TResult>(Expression<Func<T, TResult>> expression)
        {
            return GetPropertyTypeFromLambda(expression);
        }

        private static Type GetPropertyTypeFromLambda(LambdaExpression lambda)
        {
            var memberExpression = lambda.Body is UnaryExpression unaryExpression ? unaryExpression.Operand as MemberExpression : lambda.Body as MemberExpression;

            if (memberExpression == null)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Property expression '{0}' did not provide a property name.", lambda));
            }

            // This is the member's declared type, read after the Convert node is peeled, so o =>
            // (object)o.Count still reports int.
            return memberExpression.Type;
        }
        #endregion

        public static string GetPropertyDescription<T>(Expression<Func<T>> lambda)
        {
            // A null default means the result is null when no DisplayAttribute is found.
            return GetPropertyDescription(lambda, null);
        }
        public static string GetPropertyDescription<T>(Expression<Func<T>> lambda, string defaultDescription)
        {
            // The cast selects the LambdaExpression overload; without it this call would resolve
            // to this same generic method and recurse forever.
            return GetPropertyDescription((LambdaExpression)lambda, defaultDescription);
        }

        public static string GetPropertyDescription<T, TOut>(Expression<Func<T, TOut>> lambda)
        {
            return GetPropertyDescription(lambda, null);
        }
        public static string GetPropertyDescription<T, TOut>(Expression<Func<T, TOut>> lambda, string defaultDescription)
        {
            return GetPropertyDescription((LambdaExpression)lambda, defaultDescription);
        }

        public static string GetPropertyDescription(LambdaExpression lambda)
        {
            return GetPropertyDescription(lambda, null);
        }
        public static string GetPropertyDescription(LambdaExpression lambda, string defaultDescription)
        {
            var displayAttribute = GetAttribute<DisplayAttribute>(lambda);
            if (displayAttribute == null)
            {
                // Returned only when no DisplayAttribute is present.
                return defaultDescription;
            }
            else
            {
                // A DisplayAttribute without a Description gives null here, not
                // defaultDescription.
                return displayAttribute.GetDescription();
            }
        }
    }
}
