using System;
using System.Diagnostics.CodeAnalysis;
using LorneLix.Converters;

namespace LorneLix.Configuration
{
    /// <summary>
    /// Supplies the string conversion for a mapped property, either as a converter type or as a
    /// pair of functions.
    /// </summary>
    public interface IConfigureTypeConverter
    {
        /// <summary>
        /// Supplies a type that will convert result of property to string and back
        /// </summary>
        /// <param name="converter">The type that performs the conversion.</param>
        /// <example>Supply a type for the converter
        /// <code>configuration.UseTypeConverter(typeof(CustomConverter));</code>
        /// </example>
        IConfigurationMappingBuilder UseTypeConverter(Type converter);

        /// <summary>
        /// Allows two functions to be supplied that will convert to and from and instance of type <c>T</c> to/from a string representation.
        /// </summary>
        /// <typeparam name="T">The type of the supplied functions</typeparam>
        /// <param name="convertToString">Takes a <c>T</c> as its first parameter and converts to a string</param>
        /// <param name="createFromString">Takes a <c>string</c> as its first parameter and converts to a <c>T</c></param>
        IConfigurationMappingBuilder UseTypeConverterFunctions<T>(Func<T, string> convertToString, Func<string, T> createFromString);
    }
}
