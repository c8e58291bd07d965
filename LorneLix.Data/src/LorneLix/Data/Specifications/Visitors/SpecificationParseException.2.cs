/*
 * A custom exception deriving directly from Exception, offering the usual message, inner-exception
 * and serialization constructors, each passing its arguments unchanged to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace lornelix.Data.Specifications.Visitors
{
    [Serializable]
    public class SpecificationParseException : Exception
    {
        public SpecificationParseException(string message)
            : base(message)
        {
        }

        public SpecificationParseException()
        {
        }

        public SpecificationParseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Used by runtime serialization; the class adds no fields, so the base constructor
        /// restores all state.
        /// </summary>
        protected SpecificationParseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
