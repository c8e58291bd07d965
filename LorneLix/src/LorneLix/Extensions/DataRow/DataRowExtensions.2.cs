/*
 * Reads typed values out of DataRow columns and raw cell objects, turning database nulls into
 * defaults. The methods range from fully guarded reads, which also tolerate a null row or a
 * missing column, down to bare casts that assume the value is present and of the right type.
 * String results pass through StringCache.GetReference. BuildColumnMap turns column names into
 * ordinal positions for index-based access.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Data;
using lornelix.Caching;

#endregion

namespace lornelix.Extensions.DataRow
{
    public static class DataRowExtensions
    {
        #region Methods

        public static T GetValueFromRowColumn<T>(this System.Data.DataRow row, string columnName)
        {
            if (row == null) return default(T);

            // A missing column returns default(T) rather than throwing, so callers cannot tell it
            // apart from a null cell or a null row.
            if (!row.Table.Columns.Contains(columnName))
                return default(T);

            if (row.IsNull(columnName)) return default(T);

            return (T)row[columnName];
        }

        public static string GetStringValueFromRowColumn(this System.Data.DataRow row, string columnName)
        {
            if (row == null) return null;

            if (!row.Table.Columns.Contains(columnName))
                return null;

            if (row.IsNull(columnName)) return null;
            string value = (string)row[columnName];
            // The cast throws if the column holds something other than a string.
            return StringCache.GetReference(value);
        }

        public static T GetValueFromRowColumnNullSafe<T>(this System.Data.DataRow row, string columnName)
        {
            // This method only performs the cast. A DBNull cell makes the cast throw unless T can
            // hold DBNull.
            var value = (T)row[columnName];
            return value;
        }

        public static T ToValueWithNullCheck<T>(this object rowData)
        {
            // The check compares against the DBNull.Value singleton. A C# null is not mapped here
            // and goes straight to the cast.
            return rowData == DBNull.Value ? default(T) : (T)rowData;
        }

        public static string ToStringWithNullCheck(this object rowData)
        {
            return (rowData == DBNull.Value) ? null : StringCache.GetReference((string)rowData);
        }

        /// <summary>
        /// This is a bare cast with no DBNull handling, meant for values already known to be
        /// non-null.
        /// </summary>
        public static T OptimisedToValue<T>(this object rowData)            
            {
                return (T)rowData;
            }

        public static string OptimisedToString(this object rowData)
        {
            return  StringCache.GetReference((string)rowData);
        }

        public static DateTimeOffset ToValue(this object rowData, TimeSpan offset)            
        {
            // The stored DateTime is paired with the given offset, not converted to it.
            // DateTimeOffset's constructor throws if the DateTime's Kind conflicts with the
            // offset, for example a Utc value with a nonzero offset.
            return rowData == DBNull.Value ? default(DateTimeOffset) : new DateTimeOffset((DateTime)rowData, offset);
        }

        public static T GetValueFromRowColumnSafe<T>(this System.Data.DataRow row, string columnName)
        {
            // Only the cell is checked here: a null row or an unknown column throws instead of
            // returning default.
            if (row.IsNull(columnName)) return default(T);

            return (T)row[columnName];
        }

        public static DateTimeOffset? GetDateTimeValueFromRowColumn(this System.Data.DataRow row, string columnName, TimeSpan offset)
        {
            if (row == null) return null;

            if (!row.Table.Columns.Contains(columnName))
                return null;

            if (row.IsNull(columnName)) return null;
            return new DateTimeOffset((DateTime)row[columnName], offset);
        }

        public static Dictionary<string, int> BuildColumnMap(DataTable table)
        {
            var map = new Dictionary<string, int>();
            DataColumnCollection columns = table.Columns;

            for (int c = 0; c < columns.Count; c++)
            {
                // Lookups in the map are case-sensitive and match exact column names only. For
                // columns A and B, the map holds A→0 and B→1.
                map.Add(columns[c].ColumnName, c);
            }

            return map;
        }

        #endregion
    }
}
