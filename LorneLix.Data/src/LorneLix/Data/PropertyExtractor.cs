/*
 * Wraps a delegate that turns an object of type T into a sequence of ExtractedProperty entries,
 * under a display name. Create accepts any such delegate. The two single-property factories build
 * a delegate that yields exactly one entry from a selector: one for struct results, one for
 * nullable or reference results. Extract runs the delegate and replaces an empty or all-null
 * result with an empty sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using LorneLix.Expressions;

namespace LorneLix.Data
{
    public class PropertyExtractor<T>
        where T : class
    {
        private PropertyExtractor(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>
        /// Set only through the factories' object initializers, since the constructor is private.
        /// </summary>
        private MultiplePropertyInfoCreator PropertyInfoCreator { get; set; }

        public static PropertyExtractor<T> Create(string name, MultiplePropertyInfoCreator multiplePropertyInfoCreator)
        {
            return new PropertyExtractor<T>(name)
                       {
                           PropertyInfoCreator = multiplePropertyInfoCreator
                       };
        }

        public static PropertyExtractor<T> CreateForValueType<TOut>(string key, string displayName, Expression<Func<T, TOut>> valueExtractor, Func<TOut?, object> currentValueTransform = null, Func<T, bool> filter = null) where TOut : struct
        {
            return new PropertyExtractor<T>(displayName)
                       {
                           PropertyInfoCreator = (current) => new[] { ExtractedProperty.CreateForValueType(current, key, displayName, valueExtractor, currentValueTransform, filter) }
                       };
        }

        public static PropertyExtractor<T> CreateForNullable<TOut>(string key, string displayName, Expression<Func<T, TOut>> valueExtractor, Func<TOut, object> currentValueTransform = null, Func<T, bool> filter = null)
        {
            return new PropertyExtractor<T>(displayName)
                       {
                           PropertyInfoCreator = (current) => new[] { ExtractedProperty.CreateForNullable(current, key, displayName, valueExtractor, currentValueTransform, filter) }
                       };
        }

        public delegate IEnumerable<ExtractedProperty> MultiplePropertyInfoCreator(T current);

        public IEnumerable<ExtractedProperty> Extract(T current)
        {
            var propertyProps = this.PropertyInfoCreator(current);

            // All is true for an empty sequence too, so an empty result also becomes
            // Enumerable.Empty. A mix of null and non-null entries is returned unchanged, nulls
            // included.
            if(propertyProps.All(a => a == null))
                return Enumerable.Empty<ExtractedProperty>();

            return propertyProps;
        }
    }
}
