/*
 * Round-trip test of the BinaryWriter and BinaryReader extensions: string lists, variable-length
 * integers, nullable values and runs of repeated values. The values are read back in the order
 * they were written. Each must match what was written, and the reader must stop exactly at the end
 * of the stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LorneLix.Core.Extensions.IO;
using Xunit;

namespace LorneLix.Tests.Core
{
    public class BinaryExtensionsTests
    {
        [Fact]
        public void WhatIsWrittenReadsBackTheSame()
        {
            var stream = new MemoryStream();
            // leaveOpen is true, so disposing the writer leaves the MemoryStream open for reading.
            using (var writer = new BinaryWriter(stream, System.Text.Encoding.UTF8, true))
            {
                writer.WriteStrings(new[] { "a", "", "ccc" });
                writer.WriteVariableLengthEncoded(-300);
                writer.WriteVariableLengthEncoded(long.MinValue);
                writer.WriteVariableLengthEncoded(uint.MaxValue);
                writer.WriteVariableLengthEncoded((int?)null);
                writer.WriteVariableLengthEncoded((long?)-5);
                writer.WriteNullableString(null);
                writer.WriteSpanWithRepeatValueEncoding(new ReadOnlySpan<int>(new[] { 5, 5, 5, 7 }), (w, i) => w.Write(i), EqualityComparer<int>.Default);
            }
            // Checks that all these values together take fewer than 40 bytes.
            Assert.True(stream.Length < 40);

            stream.Position = 0;
            using (var reader = new BinaryReader(stream))
            {
                Assert.Equal(new[] { "a", "", "ccc" }, reader.ReadStrings().ToArray());
                // Each read must match the type of its write: int, long, uint, then the nullable
                // forms.
                Assert.Equal(-300, reader.ReadVariableLengthEncodedInt());
                Assert.Equal(long.MinValue, reader.ReadVariableLengthEncodedLong());
                Assert.Equal(uint.MaxValue, reader.ReadVariableLengthEncodedUInt());
                Assert.Null(reader.ReadVariableLengthEncodedNullableInt());
                Assert.Equal(-5, reader.ReadVariableLengthEncodedNullableLong());
                Assert.Null(reader.ReadNullableString());
                Assert.Equal(new[] { 5, 5, 5, 7 }, reader.ReadArrayWithRepeatValueEncoding(r => r.ReadInt32()));
                // The reader used up exactly the bytes that were written, with nothing left over.
                Assert.Equal(stream.Length, stream.Position);
            }

            var none = new MemoryStream();
            // With a second argument of 0, only a single zero byte is written, even though the
            // array holds one string.
            new BinaryWriter(none).WriteStrings(new[] { "x" }, 0);
            Assert.Equal(new byte[] { 0 }, none.ToArray());
        }
    }
}
