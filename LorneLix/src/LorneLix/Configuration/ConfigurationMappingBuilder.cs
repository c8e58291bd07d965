using System;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;

namespace LorneLix.Configuration
{
    /// <summary>
    /// Where and how <see cref="SettingsProviderConfigurationPersister"/> keeps one key: the
    /// provider, the section (the context's GroupName) and settings key, the scope attribute and
    /// the string conversion. What a key's mapping leaves unset is read from the default mapping
    /// each time, so later changes to the default apply to it.
    /// </summary>
    internal sealed class ConfigurationMappingBuilder : IConfigurationMappingBuilder
    {
        private readonly ConfigurationMappingBuilder _defaultMapping;
        private string _sectionName;
        private string _settingsKey;
        private SettingAttribute _attribute;
        private bool? _serialiseAsDataContract;
        private System.Configuration.SettingsProvider _settingsProvider;
        private TypeConverter _typeConverter;

        public ConfigurationMappingBuilder(string key, ConfigurationMappingBuilder defaultMapping)
        {
            Key = key;
            _defaultMapping = defaultMapping;
        }

        /// <summary>
        /// The mapping of keys not mapped on their own: user-scoped plain strings through the
        /// framework's LocalFileSettingsProvider, grouped, as a settings class groups its values,
        /// under the persister's class name.
        /// </summary>
        public static ConfigurationMappingBuilder CreateDefault()
        {
            var mapping = new ConfigurationMappingBuilder(null, null);
            mapping.WithSectionName(typeof(SettingsProviderConfigurationPersister).FullName)
                .WithSettingsKey(string.Empty)
                .AsUserSetting()
                .SerialiseAsString()
                .UseSettingsProviderType(typeof(LocalFileSettingsProvider));
            return mapping;
        }

        public string Key { get; }

        public string SectionName => _sectionName ?? _defaultMapping?.SectionName;

        public string SettingsKey => _settingsKey ?? _defaultMapping?.SettingsKey;

        public SettingAttribute Attribute => _attribute ?? _defaultMapping?.Attribute;

        public bool ShouldSerialiseAsDataContract => _serialiseAsDataContract ?? _defaultMapping?.ShouldSerialiseAsDataContract ?? false;

        public System.Configuration.SettingsProvider SettingsProvider => _settingsProvider ?? _defaultMapping?.SettingsProvider;

        public TypeConverter TypeConverter => _typeConverter ?? _defaultMapping?.TypeConverter;

        public IConfigurationMappingBuilder WithSectionName(string sectionName)
        {
            _sectionName = sectionName;
            return this;
        }

        public IConfigurationMappingBuilder WithSettingsKey(string settingsKey)
        {
            _settingsKey = settingsKey;
            return this;
        }

        public IConfigurationMappingBuilder AsApplicationSetting()
        {
            _attribute = new ApplicationScopedSettingAttribute();
            return this;
        }

        public IConfigurationMappingBuilder AsUserSetting()
        {
            _attribute = new UserScopedSettingAttribute();
            return this;
        }

        public IConfigurationMappingBuilder SerialiseAsString()
        {
            _serialiseAsDataContract = false;
            return this;
        }

        public IConfigurationMappingBuilder SerialiseAsDataContract()
        {
            _serialiseAsDataContract = true;
            return this;
        }

        /// <summary>
        /// Creates and initialises the provider as a settings class does with the provider type it
        /// names.
        /// </summary>
        public IConfigurationMappingBuilder UseSettingsProviderType(Type type)
        {
            var settingsProvider = (System.Configuration.SettingsProvider)Activator.CreateInstance(type);
            settingsProvider.Initialize(type.Name, null);
            return UseSettingsProvider(settingsProvider);
        }

        public IConfigurationMappingBuilder UseSettingsProvider(System.Configuration.SettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
            return this;
        }

        public IConfigurationMappingBuilder UseTypeConverter(Type converter)
        {
            _typeConverter = (TypeConverter)Activator.CreateInstance(converter);
            return this;
        }

        public IConfigurationMappingBuilder UseTypeConverterFunctions<T>(Func<T, string> convertToString, Func<string, T> createFromString)
        {
            _typeConverter = new FunctionTypeConverter<T>(convertToString, createFromString);
            return this;
        }

        /// <summary>
        /// Converts a T to and from its string form with the two functions given.
        /// </summary>
        private sealed class FunctionTypeConverter<T> : TypeConverter
        {
            private readonly Func<T, string> _convertToString;
            private readonly Func<string, T> _createFromString;

            public FunctionTypeConverter(Func<T, string> convertToString, Func<string, T> createFromString)
            {
                _convertToString = convertToString;
                _createFromString = createFromString;
            }

            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                return value is string text ? _createFromString(text) : base.ConvertFrom(context, culture, value);
            }

            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                return destinationType == typeof(string) && value is T typed ? _convertToString(typed) : base.ConvertTo(context, culture, value, destinationType);
            }
        }
    }
}
