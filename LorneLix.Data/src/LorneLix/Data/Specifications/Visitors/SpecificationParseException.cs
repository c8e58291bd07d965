/*
 * Exception that SpecificationBuilder throws when an expression cannot be reduced to known terms.
 */
using System;
using System.Runtime.Serialization;

namespace LorneLix.Data.Specifications.Visitors
{
    [Serializable]
    public class SpecificationParseException : Exception
    {
        public SpecificationParseException(string message) : base(message) { }

        public SpecificationParseException() { }

        public SpecificationParseException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Deserialization constructor that goes with the Serializable attribute.
        /// </summary>
        protected SpecificationParseException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
