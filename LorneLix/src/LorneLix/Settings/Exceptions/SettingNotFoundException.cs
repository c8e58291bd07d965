namespace lornelix.Settings.Exceptions
{
    using System;
    using System.Globalization;
    using System.Runtime.Serialization;

    /// <summary>Represents an error that occurs when attempted to retrieve a setting that could not be found.</summary>
    [Serializable]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors")]
    public class SettingNotFoundException : SettingException
    {
        /// <summary>Initializes a new instance.</summary>
        /// <param name="key">The key that was not found.</param>
        public SettingNotFoundException(ISettingKey key)
            : base(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.SettingNotFoundExceptionMessage, key), key)
        {
            // do nothing
        }

        /// <summary>Initializes a new instance.</summary>
        /// <param name="key">The key that was not found.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public SettingNotFoundException(ISettingKey key, Exception innerException)
            : base(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.SettingNotFoundExceptionMessage, key), innerException, key)
        {
            // do nothing
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingNotFoundException" /> class.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext" /> that contains contextual information about the source or destination.</param>
        protected SettingNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // do nothing
        }
    }
}
