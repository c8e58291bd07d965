using System;
using System.Linq;
using System.Linq.Expressions;
using lornelix.Diagnostics;
using lornelix.Extensions;

namespace lornelix.Data
{
	/// <summary>
	/// Describes an extracted property from an object
	/// </summary>
	public class ExtractedProperty
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ExtractedProperty" /> class.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="displayName">Display name of the.</param>
		/// <param name="unitsOfMeasure">The UI of measure.</param>
		/// <param name="description">The description.</param>
		/// <param name="value">The value.</param>
		/// <param name="propertyType">Type of the property.</param>
		public ExtractedProperty(string key, 
			string displayName, 
			UnitsOfMeasure unitsOfMeasure, 
			string description, 
			object value,
			Type propertyType)
		{
			Key = key;
			DisplayName = displayName;
			UnitsOfMeasure = unitsOfMeasure;
			Description = description;
			Value = value;
			PropertyType = propertyType;
		}

		/// <summary>
		/// Gets the key.
		/// </summary>
		/// <value>The key.</value>
		public string Key { get; private set; }

		/// <summary>
		/// Gets the display name.
		/// </summary>
		/// <value>The display name.</value>
		public string DisplayName { get; private set; }

		/// <summary>
		/// Gets the UI of measure.
		/// </summary>
		/// <value>The UI of measure.</value>
		public UnitsOfMeasure UnitsOfMeasure { get; private set; }

		/// <summary>
		/// Gets the description.
		/// </summary>
		/// <value>The description.</value>
		public string Description { get; private set; }

		/// <summary>
		/// Gets the type of the property.
		/// </summary>
		/// <value>The type of the property.</value>
		public Type PropertyType { get; private set; }

		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <value>The value.</value>
		public Object Value { get; private set; }

		/// <summary>
		/// Creates for value type.
		/// </summary>
		/// <typeparam name="T">Type of object that we are extracting property from</typeparam>
        /// <typeparam name="TOut">The type of the t out.</typeparam>
		/// <param name="current">The current object we are extracting the property from.</param>
		/// <param name="key">The key.</param>
		/// <param name="displayName">Display name of the.</param>
		/// <param name="valueExtractor">The value extractor.</param>
        /// <param name="currentValueTransform">The current value transform.</param>
        /// <param name="filter">The filter.</param>
		/// <returns></returns>
        public static ExtractedProperty CreateForValueType<T, TOut>(T current, 
            string key, 
            string displayName, 
            Expression<Func<T, TOut>> valueExtractor, 
            Func<TOut?, object> currentValueTransform = null,
            Func<T, bool> filter = null)
            where TOut : struct
		{
            // The value is lifted to TOut? so value and nullable properties share one path, and a
            // null object can yield null.
            return Create(current, key, displayName, valueExtractor, t => new TOut?(t), currentValueTransform, filter);
		}

		/// <summary>
		/// Creates for nullable.
		/// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TOut">Type of the T out.</typeparam>
		/// <param name="current">The current.</param>
		/// <param name="key">The key.</param>
		/// <param name="displayName">Display name of the.</param>
		/// <param name="valueExtractor">The value extractor.</param>
		/// <param name="currentValueTransform">The current value transform.</param>
        /// <param name="filter">The filter.</param>
		/// <returns></returns>
        public static ExtractedProperty CreateForNullable<T, TOut>(T current, 
            string key, 
            string displayName, 
            Expression<Func<T, TOut>> valueExtractor, 
            Func<TOut, object> currentValueTransform = null,
            Func<T, bool> filter = null)
		{            
            // Fails fast when TOut cannot be null, because the shared path uses default(TOut) for
            // a null object.
            CheckTypeIsNullable<TOut>();

            return Create(current, key, displayName, valueExtractor, t => t, currentValueTransform, filter);
		}

		/// <summary>
		/// Creates the specified current.
		/// </summary>
		/// <typeparam name="T"></typeparam>
        /// <typeparam name="TOut">The type of the t out.</typeparam>
        /// <typeparam name="TOutNullable">The type of the t out nullable.</typeparam>
		/// <param name="current">The current.</param>
		/// <param name="key">The key.</param>
		/// <param name="displayName">Display name of the.</param>
		/// <param name="valueExtractor">The value extractor.</param>
		/// <param name="castToNullable">The cast to nullable.</param>
		/// <param name="currentValueTransform">The current value transform.</param>
        /// <param name="filter">The filter.</param>
		/// <returns></returns>
        private static ExtractedProperty Create<T, TOut, TOutNullable>(T current, 
            string key, 
            string displayName, 
            Expression<Func<T, TOut>> valueExtractor,
            Func<TOut, TOutNullable> castToNullable,
            Func<TOutNullable, object> currentValueTransform,
            Func<T, bool> filter)
		{
            if (!SafeExecuteFilter(key, filter, current))
            {
                // Callers must expect null when the filter rejects the object or throws.
                return null; // do not create
            }

            // The expression is compiled on every call; it is also kept as an expression so units
            // and description can be read from its property.
            var property = valueExtractor.Compile();
			// A null object gives a null value instead of invoking the getter.
			var valueExtracted = current.IsNotNull() ? castToNullable(property(current)) : default(TOutNullable);
			// The transform also receives the null, so it must handle it.
			var valueTransformed = currentValueTransform != null ? currentValueTransform(valueExtracted) : valueExtracted;

			return new ExtractedProperty(key,
				displayName,
				UnitsOfMeasureAttribute.GetUnitsOfMeasure(valueExtractor),				                        
				PropertyHelper.GetPropertyDescription(valueExtractor),
                valueTransformed,
				typeof(TOut));
		}

        /// <summary>
        /// Safes the execute filter.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">The key.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        static private bool SafeExecuteFilter<T>(string key, Func<T, bool> filter, T value)
        {
            if (filter.IsNull())
            {
                return true;
            }

            try
            {
                return filter(value);
            }
            catch (Exception ex)
            {
                // A filter that throws is logged and treated as rejecting, so one bad filter
                // cannot stop extraction.
                GLog.Info(ex, "[{0}] occurred while attempting to execute filter to create [{1}] PropertyInfo from [{2}]. Assuming false for filter result.", ex.GetType().GetFriendlyName(), key, typeof(T).GetFriendlyName());
                return false;
            }
        }

        /// <summary>
        /// If <typeparamref name="TOut"/> is not Nullable{struct}, throws exception
        /// </summary>
        private static void CheckTypeIsNullable<TOut>()
        {
            var dummyValue = default(TOut);
            // default(TOut) is null only for classes and Nullable<>; any other struct throws here.
            if (dummyValue.IsNotNull())
            {
                throw new InvalidOperationException(string.Format("Generic type <TOut = {0}> used for CreateForNullable should be nullable (class or Nullable<>). Use CreateForValueType.", typeof(TOut)));
            }
        }
	}
}
