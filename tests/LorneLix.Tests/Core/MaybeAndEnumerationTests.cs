/*
 * Tests Maybe, an optional-value wrapper, and the Enumeration base for class-based enumerations:
 * parsing by value and by display name, conversion through a TypeConverter using the value as a
 * string, and DataContract serialisation that resolves back to the same static instance.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using LorneLix.Enumerations;
using Xunit;

namespace LorneLix.Tests.Core
{
    public class MaybeAndEnumerationTests
    {
        /// <summary>
        /// Colour has one plain member, one marked as the fallback on deserialisation and one
        /// marked for explicit access only.
        /// </summary>
        [DataContract]
        public sealed class Colour : Enumeration<Colour, int>
        {
            public static readonly Colour Red = new Colour(1, "Red");
            [DefaultEnumerationValueOnDeserialsation]
            public static readonly Colour Unknown = new Colour(0, "Unknown");
            [ExplicitAccessOnly]
            public static readonly Colour Hidden = new Colour(9, "Hidden");

            /// <summary>
            /// The private constructor means the three static fields are the only Colour instances.
            /// </summary>
            private Colour(int value, string displayName) : base(value, displayName) { }
        }

        [Fact]
        public void MaybeTreatsNullAsEmptyAndRefusesToReadAnEmptyValue()
        {
            // An int converts implicitly to a Maybe holding it.
            Maybe<int> five = 5;
            Maybe<string> empty = Maybe.Empty;

            Assert.False(Maybe.Create<string>(null).HasValue);
            Assert.Equal("5", five.ConvertValueTo(v => v.ToString()).Value);
            // A converter that returns null gives an empty Maybe, not a Maybe holding null.
            Assert.False(five.ConvertValueTo<int, string>(v => null).HasValue);
            Assert.Throws<InvalidOperationException>(() => empty.Value);
        }

        [Fact]
        public void EnumerationParsesConvertsAndDeserialisesToItsMembers()
        {
            // GetAll leaves out Hidden, so sorting by value descending gives Red (1) then Unknown
            // (0).
            Assert.Equal(new[] { Colour.Red, Colour.Unknown }, Colour.GetAll().OrderByDescending(c => c.Value));
            Assert.Same(Colour.Red, Colour.ParseFromDisplayName("Red"));
            // Hidden's value, 9, cannot be parsed even though a member has it.
            Assert.Throws<ArgumentOutOfRangeException>(() => Colour.ParseFromValue(Colour.Hidden.Value));

            var converter = TypeDescriptor.GetConverter(typeof(Colour));
            Assert.Same(Colour.Red, converter.ConvertFrom("1"));
            // The converter goes through the value, so Red becomes the string "1" and back.
            Assert.Equal("1", converter.ConvertTo(Colour.Red, typeof(string)));

            var serializer = new DataContractSerializer(typeof(Colour));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, Colour.Red);
            // Deserialising returns the existing static instance, so reference equality still
            // holds after a round trip.
            Assert.Same(Colour.Red, serializer.ReadObject(new MemoryStream(stream.ToArray())));

            // Rewriting the serialised value from 1 to 7, which no member has, makes
            // deserialisation fall back to Unknown instead of failing.
            var unknownValue = Encoding.UTF8.GetString(stream.ToArray()).Replace(">1<", ">7<");
            Assert.Same(Colour.Unknown, serializer.ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(unknownValue))));
        }
    }
}
