/*
 * Adds a typed Target to the non-generic WeakReference, casting on read so that a collected
 * target, or one of another type, comes back as null.
 */
using System;
using System.Runtime.Serialization;

namespace LorneLix
{
    [Serializable]
    public class WeakReference<T> : WeakReference where T : class
    {
        public WeakReference(T target) : base(target)
        {
        }

        public WeakReference(T target, bool trackResurrection) : base(target, trackResurrection)
        {
        }

        protected WeakReference(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

#pragma warning disable CS0108 // Member hides inherited member; missing new keyword
        /// <summary>
        /// This hides the base Target rather than overriding it, so code holding the object as a
        /// plain WeakReference still sees the untyped property.
        /// </summary>
        public virtual T Target
        {
            get { return base.Target as T; }
            set { base.Target = value; }
        }
#pragma warning restore CS0108 // Member hides inherited member; missing new keyword
    }
}
