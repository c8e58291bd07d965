/*
 * Builds a key/value record for one property of an object. The value comes from compiling and
 * running a lambda, and units of measure and description are read from that same expression
 * through helper lookups. The two public factories differ only in how the extracted value is
 * lifted to a nullable type before the optional transform runs. Value types are wrapped in
 * Nullable; other types pass through after a default(TOut) check. Both go through Create, which
 * runs the optional filter first and returns null instead of a property when the filter returns
 * false or throws.
 */
namespace LorneLix.Data
{
    using System;
    using System.Linq.Expressions;
    using LorneLix.Extensions;

    using Serilog;

    /// <summary>
    /// Creates ExtractedProperty objects from expressions of properties into values.
    /// If possible, will include metadata about the property using Attribute extensions.
    /// </summary>
    public class ExtractedProperty
    {
        /// <summary>
        /// The logger is resolved again on each access and tags entries with this class as their
        /// source context.
        /// </summary>
        private static ILogger Logger { get { return Log.ForContext<ExtractedProperty>(); } }

        public ExtractedProperty(
            string key,
            string displayName,
            UnitsOfMeasure unitsOfMeasure,
            string description,
            object value,
            Type propertyType)
        {
            this.Key = key;
            this.DisplayName = displayName;
            this.UnitsOfMeasure = unitsOfMeasure;
            this.Description = description;
            this.Value = value;
            PropertyType = propertyType;
        }

        public string Key { get; }

        public string DisplayName { get; }

        public UnitsOfMeasure UnitsOfMeasure { get; }

        public string Description { get; }

        /// <summary>
        /// Unboxed type of this PropertyInfo
        /// </summary>
        public Type PropertyType { get; }

        /// <summary>
        /// Boxed value of this PropertyInfo
        /// </summary>
        public object Value { get; }

        /// <summary>
        /// Wrapping TOut in TOut? means the transform receives null, not default(TOut) such as 0,
        /// when current is null.
        /// </summary>
        public static ExtractedProperty CreateForValueType<T, TOut>(T current, string key, string displayName, Expression<Func<T, TOut>> valueExtractor, Func<TOut?, object> currentValueTransform = null, Func<T, bool> filter = null)
        where TOut : struct 
        {
            return Create(current, key, displayName, valueExtractor, t => (TOut?)t, currentValueTransform, filter);
        }

        /// <summary>
        /// The nullable check runs at call time, before any argument is validated.
        /// </summary>
        public static ExtractedProperty CreateForNullable<T, TOut>(T current, string key, string displayName, Expression<Func<T, TOut>> valueExtractor, Func<TOut, object> currentValueTransform = null, Func<T, bool> filter = null)
        {
            CheckTypeIsNullable<TOut>();
            return Create(current, key, displayName, valueExtractor, t => t, currentValueTransform, filter);
        }

        private static ExtractedProperty Create<T, TOut, TOutNullable>(T current, string key, string displayName, Expression<Func<T, TOut>> valueExtractor, Func<TOut, TOutNullable> castToNullable, Func<TOutNullable, object> currentValueTransform, Func<T, bool> filter)
        {
            // Key, display name, extractor and cast are required; the filter and the transform may
            // be null.
            if (key == null) throw new ArgumentNullException("key");
            if (displayName == null) throw new ArgumentNullException("displayName");
            if (valueExtractor == null) throw new ArgumentNullException("valueExtractor");
            if (castToNullable == null) throw new ArgumentNullException("castToNullable");

            // The filter runs before the expression is compiled and receives current even when it
            // is null.
            var include = SafeExecuteFilter(key, filter, current);
            if (!include) return null;

            // The expression is compiled again on every call; nothing is cached.
            var getValue = valueExtractor.Compile();
            // When current is null the extractor never runs and the value is
            // default(TOutNullable), which is null for the lifted types both factories pass in.
            var currentValue = current != null ? castToNullable(getValue(current)) : default(TOutNullable);
            // PropertyType records typeof(TOut), the unlifted type, for example int for
            // CreateForValueType with TOut = int. Value holds the boxed, possibly transformed,
            // result.
            return new ExtractedProperty(key, displayName, UnitsOfMeasureAttribute.GetUnitsOfMeasure(valueExtractor), PropertyHelper.GetPropertyDescription(valueExtractor), (currentValueTransform != null) ? currentValueTransform(currentValue) : currentValue, typeof (TOut));
        }

        private static bool SafeExecuteFilter<T>(string key, Func<T, bool> filter, T value)
    { 

            // With no filter, the property is always included.
            if (filter == null) return true;

            try
            {
                return filter(value);
            }
            catch (Exception ex)
            {
                // The exception is logged at Information level and swallowed, so a faulty filter
                // silently drops the property.
                Logger.Information(
                    ex,
                    "Error occurred while attempting to execute filter to create [{Key}] PropertyInfo from [{Type}]. Assuming false for filter result.",
                    key,
                    typeof(T).GetFriendlyName());
                return false;
            }
        }
        private static void CheckTypeIsNullable<TOut>()
        {
            // default(TOut) is null only for reference types and Nullable<>, so int throws here
            // while string and int? pass.
            if (default(TOut) != null)
            {
                throw new InvalidOperationException(
                    string.Format("Generic type <TOut = {0}> used for CreateForNullable should be nullable (class or Nullable<>). Use CreateForValueType.", typeof(TOut)));
            }
        }
    }
}
