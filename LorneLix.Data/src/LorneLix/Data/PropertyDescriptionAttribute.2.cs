using System;
using System.Linq.Expressions;
using System.ComponentModel.DataAnnotations;

namespace lornelix.Data
{
	/// <summary>
	/// Description of a property for display purposes
	/// </summary>
    [Obsolete("System.ComponentModel.DataAnnotations.DisplayAttribute instead", true /*error*/)]
	public class PropertyDescriptionAttribute : Attribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyDescriptionAttribute"/> class.
		/// </summary>
		/// <param name="propertyDescription">The property description.</param>
        [Obsolete("System.ComponentModel.DataAnnotations.DisplayAttribute instead", true /*error*/)]
		public PropertyDescriptionAttribute(string propertyDescription)
		{
			// Every member is marked obsolete as an error, so any use fails to compile; it is kept
			// only so the type still exists.
			this.PropertyDescription = propertyDescription;
		}

		/// <summary>
		/// Gets the property description.
		/// </summary>
		/// <value>The property description.</value>
		public string PropertyDescription { get; private set; }

        /// <summary>
        /// Gets the attribute from a lambda expression
        /// </summary>
        /// <param name="lambda">The lambda.</param>
        /// <param name="defaultString">The default string.</param>
        /// <returns></returns>
        [Obsolete("Apply System.ComponentModel.DataAnnotations.DisplayAttribute to property and use lornelix.PropertyHelper to access instead", true /*error*/)]
        static public string GetPropertyDescription<T>(Expression<Func<T>> lambda, string defaultString = null)
        {
            return GetPropertyDescription((LambdaExpression)lambda, defaultString);
        }

        /// <summary>
        /// Gets the attribute from a lambda expression
        /// </summary>
        /// <param name="lambda">The lambda.</param>
        /// <param name="defaultString">The default string.</param>
        /// <returns></returns>
        [Obsolete("Apply System.ComponentModel.DataAnnotations.DisplayAttribute to property and use lornelix.PropertyHelper to access instead", true /*error*/)]
        static public string GetPropertyDescription<T, TOut>(Expression<Func<T, TOut>> lambda, string defaultString = null)
        {
            return GetPropertyDescription((LambdaExpression)lambda, defaultString);
        }

        /// <summary>
        /// Gets the attribute from a lambda expression
        /// </summary>
        /// <param name="lambda">The lambda.</param>
        /// <param name="defaultString">The default string.</param>
        /// <returns></returns>
        [Obsolete("Apply System.ComponentModel.DataAnnotations.DisplayAttribute to property and use lornelix.PropertyHelper to access instead", true /*error*/)]
        static public string GetPropertyDescription(LambdaExpression lambda, string defaultString = null)
        {
            // The DisplayAttribute description is used, so only that attribute on the property is
            // consulted.
            var attribute = PropertyHelper.GetAttribute<DisplayAttribute>(lambda);

            if (attribute.IsNull())
            {
                // A property without DisplayAttribute gives the default, which is null when none
                // is passed.
                return defaultString; 
            }

            return attribute.GetDescription();
        }
	}
}
