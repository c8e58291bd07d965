namespace lornelix.Settings.Exceptions
{
    using System;
    using System.Globalization;
    using System.Runtime.Serialization;

    /// <summary>Represents an error that occurs when attempted to insert a duplicate setting.</summary>
    [Serializable]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors")]
    public class SettingExistsException : SettingException
    {
        /// <summary>Initializes a new instance.</summary>
        /// <param name="key">The setting key.</param>
        public SettingExistsException(ISettingKey key)
            : base(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.SettingExistsExceptionMessage, key), key)
        {
            // do nothing
        }

        /// <summary>Initializes a new instance.</summary>
        /// <param name="key">The setting key that produced the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public SettingExistsException(ISettingKey key, Exception innerException)
            : base(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.SettingExistsExceptionMessage, key), innerException, key)
        {
            // do nothing
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingExistsException" /> class.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext" /> that contains contextual information about the source or destination.</param>
        protected SettingExistsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // do nothing
        }
    }
}
