/*
 * Reads and writes typed configuration through a System.Configuration SettingsProvider, with a
 * per-key mapping that supplies the provider, section, settings key, attribute and optional
 * converter. Keys registered with Map get their own stored mapping built on the default one. Any
 * other key gets a fresh mapping from the default on each call, and that mapping is not stored.
 * Each read or write builds a one-off SettingsProperty and SettingsContext from the mapping, then
 * converts between the typed value and its serialised string when a converter applies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using LorneLix.TypeConverters;

namespace LorneLix.Configuration
{
	public sealed class SettingsProviderConfigurationPersister : ConfigurationPersisterBase
	{
		private readonly ConfigurationMappingBuilder _defaultMapping;

		private readonly Dictionary<string, ConfigurationMappingBuilder> _mappings
			= new Dictionary<string, ConfigurationMappingBuilder>();

		public SettingsProviderConfigurationPersister()
		{
			_defaultMapping = ConfigurationMappingBuilder.CreateDefault();
		} 

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		protected override bool TryGetConfiguration<T>(ConfigurationKey<T> key, out T configuration)
		{
			if (null == key)
			{
				throw new ArgumentNullException("key");
			}

			var mapping = GetMappingForKey(key);

			var property = GePropertyForMapping<T>(mapping);
			var context = GetContextForMapping(mapping);

			var values = mapping.SettingsProvider.GetPropertyValues(context, new SettingsPropertyCollection { property });

			var value = values[property.Name];

			object convertedValue = null;

			var converter = mapping.TypeConverter;
			// Data-contract serialisation takes precedence over any converter set on the mapping.
			if (mapping.ShouldSerialiseAsDataContract)
			{
				converter = new DataContractSerializerTypeConverter<T>();
			}

			if (converter != null)
			{
				try
				{
					convertedValue = converter.ConvertFrom(null, CultureInfo.InvariantCulture, value.SerializedValue);
				}
				catch (Exception ex)
				{
					// A conversion failure is only logged; convertedValue stays null, so the read
					// reports not found.
					lornelix.Diagnostics.GLog.Error(
						ex,
						"Failed to convert setting with key '{0}' to type '{1}'. TypeConverter: {2}, Serialised value : {3}",
						key.Key,
						typeof(T).Name,
						converter,
						value.SerializedValue);
				}
			}
			else
			{
				convertedValue = value.PropertyValue;	
			}

			// A null result never matches T here, so null reads, like failed conversions, return
			// false with default(T).
			if (convertedValue is T)
			{
				configuration = (T) convertedValue;
				return true;
			}

			configuration = default(T);
			return false;
		}

		protected override void PersistConfiguration<T>(ConfigurationKey<T> key, T configuration)
		{
			var mapping = GetMappingForKey(key);

			var property = GePropertyForMapping<T>(mapping);
			var context = GetContextForMapping(mapping);

			// Both flags make the provider throw on serialisation errors rather than skip the
			// value.
			property.ThrowOnErrorDeserializing = true;
			property.ThrowOnErrorSerializing = true;

			var value = new SettingsPropertyValue(property);

			var newValue = (object)configuration;

			var converter = mapping.TypeConverter;
			if (mapping.ShouldSerialiseAsDataContract)
			{
				converter = new DataContractSerializerTypeConverter<T>();
			}

			if (converter != null)
			{
				// With a converter, the provider receives an invariant-culture string instead of
				// the typed object.
				newValue = converter.ConvertToInvariantString(configuration);
			}

			value.PropertyValue = newValue;

			mapping.SettingsProvider.SetPropertyValues(context, new SettingsPropertyValueCollection { value });
		}

		private ConfigurationMappingBuilder GetMappingForKey(ConfigurationKey key)
		{
			ConfigurationMappingBuilder mapping;
			if (!_mappings.TryGetValue(key.Key, out mapping))
			{
				mapping = new ConfigurationMappingBuilder(key.Key, _defaultMapping);
			}

			return mapping;
		}

		private static SettingsProperty GePropertyForMapping<T>(ConfigurationMappingBuilder mapping)
		{
			var key = mapping.Key;

			var setting = new SettingsProperty(key);
			setting.SerializeAs = SettingsSerializeAs.String;

			if (mapping.ShouldSerialiseAsDataContract)
			{
				// Data-contract values travel as strings, so the property type is string rather
				// than T.
				setting.PropertyType = typeof(string);
			}
			else
			{
				setting.PropertyType = typeof(T);
			}

			// The mapping's attribute is keyed by its own runtime type in the property's attribute
			// dictionary.
			setting.Attributes.Add(mapping.Attribute.GetType(), mapping.Attribute);

			return setting;
		}

		private static SettingsContext GetContextForMapping(ConfigurationMappingBuilder mapping)
		{
			var context = new SettingsContext
			{
				{ "GroupName", mapping.SectionName },
				{ "SettingsKey", mapping.SettingsKey },
			};
			return context;
		}

		public IConfigurationMappingBuilder MapDefault()
		{
			return _defaultMapping;
		}

		public IConfigurationMappingBuilder Map(string key)
		{
			ConfigurationMappingBuilder mapping;
			if (!_mappings.TryGetValue(key, out mapping))
			{
				mapping = new ConfigurationMappingBuilder(key, _defaultMapping);
				_mappings.Add(key, mapping);
			}

			return mapping;
		}
	}
}
