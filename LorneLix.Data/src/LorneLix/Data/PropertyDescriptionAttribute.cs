/*
 * Reads a property's description from its DisplayAttribute, given a lambda that selects the
 * property. The typed overloads hand the lambda to the LambdaExpression overload, which does the
 * lookup. The class, its constructor and its methods are marked obsolete with the error flag, so
 * any code that uses them fails to compile.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

namespace LorneLix.Data
{
    [Obsolete("System.ComponentModel.DataAnnotations.DisplayAttribute instead", true)]
    public class PropertyDescriptionAttribute : Attribute
    {
        [Obsolete("System.ComponentModel.DataAnnotations.DisplayAttribute instead", true)]
        public PropertyDescriptionAttribute(string propertyDescription)
        {
            this.PropertyDescription = propertyDescription;
        }

        public string PropertyDescription { get; private set; }

        [Obsolete("Apply System.ComponentModel.DataAnnotations.DisplayAttribute to property and use lornelix.PropertyHelper to access instead", true)]
        public static string GetPropertyDescription<T>(Expression<Func<T>> lambda, string defaultString = null)
        {
            if(lambda == null) throw new System.ArgumentNullException("lambda");

            // Expression<Func<T>> derives from LambdaExpression, so this cast never yields null
            // for a non-null lambda.
            return PropertyDescriptionAttribute.GetPropertyDescription(lambda as LambdaExpression, defaultString);
        }

        [Obsolete("Apply System.ComponentModel.DataAnnotations.DisplayAttribute to property and use lornelix.PropertyHelper to access instead", true)]
        public static string GetPropertyDescription<T, TOut>(Expression<Func<T, TOut>> lambda, string defaultString = null)
        {
            if(lambda == null) throw new System.ArgumentNullException("lambda");

            return PropertyDescriptionAttribute.GetPropertyDescription(lambda as LambdaExpression, defaultString); 
        }

        [Obsolete("Apply System.ComponentModel.DataAnnotations.DisplayAttribute to property and use lornelix.PropertyHelper to access instead", true)]
        [System.Diagnostics.Contracts.Pure]
        public static string GetPropertyDescription(LambdaExpression lambda, string defaultString = null)
        {
            if(lambda == null) throw new System.ArgumentNullException("lambda");

            // This attribute's own PropertyDescription is not consulted; only DisplayAttribute is
            // read, and defaultString comes back when the lookup finds none.
            var displayAttribute = PropertyHelper.GetAttribute<DisplayAttribute>(lambda);
            if(displayAttribute.IsNull()) return defaultString;
            return displayAttribute.GetDescription();
        }
    }
}
