// Stand-in for Oracle.ManagedDataAccess.Client.OracleDataReader: reads the SQLite rows, giving
// numbers as decimal as Oracle's NUMBER does.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleDataReader : DbDataReader
    {
        private readonly SqliteDataReader _inner;

        internal OracleDataReader(SqliteDataReader inner)
        {
            _inner = inner;
        }

        internal static object ToOracle(object value)
        {
            switch (value)
            {
                case long l: return (decimal)l;
                case int i: return (decimal)i;
                case short s: return (decimal)s;
                case byte b: return (decimal)b;
                // Every SQLite REAL becomes decimal here, while ODP.NET gives BINARY_DOUBLE and
                // BINARY_FLOAT columns as double and float. A NaN, an infinity or a value beyond
                // decimal's range makes this cast throw OverflowException.
                case double d: return (decimal)d;
                case float f: return (decimal)f;
                default: return value;
            }
        }

        private static bool IsNumber(Type type)
        {
            return type == typeof(long) || type == typeof(int) || type == typeof(short) || type == typeof(byte)
                || type == typeof(double) || type == typeof(float) || type == typeof(decimal);
        }

        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override int Depth => _inner.Depth;
        public override int FieldCount => _inner.FieldCount;
        public override bool HasRows => _inner.HasRows;
        public override bool IsClosed => _inner.IsClosed;
        public override int RecordsAffected => _inner.RecordsAffected;

        public override bool Read()
        {
            try
            {
                return _inner.Read();
            }
            catch (SqliteException ex)
            {
                throw OracleException.From(ex);
            }
        }

        public override bool NextResult() => _inner.NextResult();
        public override void Close() => _inner.Close();
        public override DataTable GetSchemaTable() => _inner.GetSchemaTable();
        public override string GetName(int ordinal) => _inner.GetName(ordinal);
        public override int GetOrdinal(string name) => _inner.GetOrdinal(name);
        public override string GetDataTypeName(int ordinal) => _inner.GetDataTypeName(ordinal);

        public override Type GetFieldType(int ordinal)
        {
            var type = _inner.GetFieldType(ordinal);
            return IsNumber(type) ? typeof(decimal) : type;
        }

        public override object GetValue(int ordinal) => ToOracle(_inner.GetValue(ordinal));

        public override int GetValues(object[] values)
        {
            var count = Math.Min(values.Length, FieldCount);
            for (var i = 0; i < count; i++)
                values[i] = GetValue(i);
            return count;
        }

        public override bool IsDBNull(int ordinal) => _inner.IsDBNull(ordinal);
        public override bool GetBoolean(int ordinal) => Convert.ToBoolean(GetValue(ordinal));
        public override byte GetByte(int ordinal) => Convert.ToByte(GetValue(ordinal));
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => _inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => _inner.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => _inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override DateTime GetDateTime(int ordinal) => _inner.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => Convert.ToDecimal(GetValue(ordinal));
        public override double GetDouble(int ordinal) => Convert.ToDouble(GetValue(ordinal));
        public override float GetFloat(int ordinal) => Convert.ToSingle(GetValue(ordinal));
        public override Guid GetGuid(int ordinal) => _inner.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => Convert.ToInt16(GetValue(ordinal));
        public override int GetInt32(int ordinal) => Convert.ToInt32(GetValue(ordinal));
        public override long GetInt64(int ordinal) => Convert.ToInt64(GetValue(ordinal));
        public override string GetString(int ordinal) => _inner.GetString(ordinal);
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
