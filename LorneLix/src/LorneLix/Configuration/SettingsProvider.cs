/*
 * Gives read and write providers a shared reading path. The public ReadValue overloads call the
 * derived TryReadValue and either throw or fall back to a default when it finds nothing.
 * CoerceValue turns stored strings into the requested type through TypeDescriptor converters with
 * the invariant culture.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using LorneLix.TypeConverters;

namespace LorneLix.Configuration
{
	public abstract class SettingsProvider : 
		ISettingsProvider,
		IReadSettingsProvider,
		IWriteSettingsProvider
	{
		public static ISettingsProvider Empty
		{
			get 
			{
				return NullSettingsProvider.Instance;
			}
		}

		protected SettingsProvider()
		{
			// The converter attribute is added to DateTime through TypeDescriptor, so it affects
			// DateTime conversions across the process, and it is added again each time a provider
			// is constructed.
			RegisterTypeConverter<DateTime, IsoFormatDateTimeConverter>();
		}

		public virtual T ReadValue<T>(string key)
		{
			T result;
			if (!TryReadValue<T>(key, out result))
			{
				throw new System.Collections.Generic.KeyNotFoundException(string.Format(CultureInfo.InvariantCulture, "Key '{0}' was not found", key));
			}

			return result;
		}

		public virtual T ReadValue<T>(string key, T defaultValue)
		{
			T result;

			if (!TryReadValue<T>(key, out result))
			{
				return defaultValue;
			}
			else
			{
				return result;
			}
		}

		public abstract void WriteValue<T>(string key, T value);

		protected abstract bool TryReadValue<T>(string key, out T result);

		protected T CoerceValue<T>(string input)
		{
			return ChangeType<T>(input);
		}

		/// <summary>
		/// Derived providers can override either ChangeType overload to change how stored values
		/// are converted.
		/// </summary>
		protected virtual T ChangeType<T>(object value)
		{
			return (T)ChangeType(typeof(T), value);
		}

		protected virtual object ChangeType(Type type, object value)
		{
			// Reads with the invariant culture, as the providers write.
			return TypeDescriptor.GetConverter(type).ConvertFrom(null, CultureInfo.InvariantCulture, value);
		}

		[SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
		public static void RegisterTypeConverter<T, TTypeConverter>()
			where TTypeConverter : TypeConverter
		{
			TypeDescriptor.AddAttributes(typeof(T), new TypeConverterAttribute(typeof(TTypeConverter)));
		}
	}
}
