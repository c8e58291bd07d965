/*
 * Reads typed values from System.Data rows and raw cell objects, turning DBNull into a default
 * value or null. String results are passed through StringCache.GetReference. The overloads differ
 * in how much they check before a direct cast: the full variants also tolerate a null row or a
 * missing column, while the "Optimised" variants only cast. BuildColumnMap gives a name-to-ordinal
 * lookup for a table's columns.
 */
using System;
using System.Collections.Generic;
using LorneLix.Caching;

namespace LorneLix.Extensions.DataRow
{
	/// <summary>
	/// Some extensions to provide helper methods for getting fields from a DataRow when a field may be null.
	/// </summary>
	public static class DataRowExtensions
	{
		public static T GetValueFromRowColumn<T>(this System.Data.DataRow row, string columnName)
		{
			if (row == null)
			{
				return default(T);
			}

			// A column absent from the table yields the default value instead of an exception.
			if (!row.Table.Columns.Contains(columnName))
			{
				return default(T);
			}

			if (row.IsNull(columnName))
			{
				return default(T);
			}

			// This is an unboxing cast, so T must match the stored type exactly. An int column
			// read as long throws InvalidCastException.
			return (T)row[columnName];
		}

		public static string GetStringValueFromRowColumn(this System.Data.DataRow row, string columnName)
		{
			if (row == null)
			{
				return null;
			}

			if (!row.Table.Columns.Contains(columnName))
			{
				return null;
			}

			if (row.IsNull(columnName))
			{
				return null;
			}

			string obj = (string)row[columnName];

			return StringCache.GetReference(obj);
		}

		public static T GetValueFromRowColumnNullSafe<T>(this System.Data.DataRow row, string columnName)
		{
			return (T)row[columnName];
		}

		public static T ToValueWithNullCheck<T>(this object rowData)
		{
			// DBNull.Value is a single shared instance, so a reference comparison detects database
			// nulls.
			if (rowData == DBNull.Value)
			{
				return default(T);
			}

			return (T)rowData;
		}

		public static string ToStringWithNullCheck(this object rowData)
		{
			if (rowData == DBNull.Value)
			{
				return null;
			}

			return StringCache.GetReference((string)rowData);
		}

		public static T OptimisedToValue<T>(this object rowData)
		{
			return (T)rowData;
		}

		public static string OptimisedToString(this object rowData)
		{
			return StringCache.GetReference((string)rowData);
		}

		public static DateTimeOffset ToValue(this object rowData, TimeSpan offset)
		{
			if (rowData == DBNull.Value)
			{
				return default(DateTimeOffset);
			}

			// The stored DateTime is paired with the caller's offset without shifting it. The
			// DateTimeOffset constructor throws ArgumentException if the value's Kind is Utc and
			// the offset is not zero.
			return new DateTimeOffset((DateTime)rowData, offset);
		}

		public static T GetValueFromRowColumnSafe<T>(this System.Data.DataRow row, string columnName)
		{
			if (row.IsNull(columnName))
			{
				return default(T);
			}

			return (T)row[columnName];
		}

		public static DateTimeOffset? GetDateTimeValueFromRowColumn(this System.Data.DataRow row, string columnName, TimeSpan offset)
		{
			if (row == null)
			{
				return default(DateTimeOffset?);
			}

			if (!row.Table.Columns.Contains(columnName))
			{
				return default(DateTimeOffset?);
			}

			if (row.IsNull(columnName))
			{
				return default(DateTimeOffset?);
			}

			DateTime dt = (DateTime)row[columnName];

			return new DateTimeOffset(dt, offset);
		}

		public static Dictionary<string, int> BuildColumnMap(System.Data.DataTable table)
		{
			var columnNames = new Dictionary<string, int>();
			var cols = table.Columns;
			for (int i = 0; i < cols.Count; i++)
			{
				// Each name maps to its column position, so columns Id and Name give {Id: 0, Name:
				// 1}.
				columnNames.Add(cols[i].ColumnName, i);
			}

			return columnNames;
		}
	}
}
