/*
 * Exception type with no added members that offers the usual constructors, including the
 * serialization one.
 */
using System;
using System.Runtime.Serialization;

namespace LorneLix.Exceptions
{
    [Serializable]
    public class GenericArgumentException : Exception
    {
        public GenericArgumentException()
        {
        }

        public GenericArgumentException(string message) : base(message)
        {
        }

        public GenericArgumentException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// The runtime's serialization calls this to rebuild the exception from stored data.
        /// </summary>
        protected GenericArgumentException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
