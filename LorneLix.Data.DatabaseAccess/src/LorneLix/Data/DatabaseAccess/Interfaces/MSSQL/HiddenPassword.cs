/*
 * Masks and restores the password inside a connection string. Hide passes any real password to a
 * caller-supplied callback and replaces it with "****". Unhide puts a remembered password back
 * when the string holds none or only asterisks.
 */
using System;
using System.Linq;
using LorneLix.Data.DatabaseAccess.Interfaces.Common.DatabasePasswordChallenge;

namespace LorneLix.Data.DatabaseAccess.Interfaces.MSSQL
{
	public static class HiddenPassword
	{
		public static string Unhide(string connectionString, string oldPassword)
		{
			PartialSqlConnectionBuilder builder = new PartialSqlConnectionBuilder(connectionString);

			if (!IsValidPassword(builder.Password))
				builder.Password = oldPassword;

			return builder.Build();
		}

		public static string Hide(string connectionString, Action<string> storePassword)
		{
			PartialSqlConnectionBuilder builder = new PartialSqlConnectionBuilder(connectionString);
			if (IsValidPassword(builder.Password))
			{
				storePassword(builder.Password);
			}
			builder.Password = "****";
			return builder.Build();
		}

		/// <summary>
		/// A password counts as real only if it is not blank and is not made up entirely of '*'.
		/// The blank check runs first, so IsPasswordHidden never receives null or an empty string.
		/// For example, "***" reduces to the single character '*' and counts as hidden, while "a*"
		/// reduces to two characters and counts as real.
		/// </summary>
		private static bool IsValidPassword(string password)
		{
			return !String.IsNullOrWhiteSpace(password) && !IsPasswordHidden(password);
		}

		private static bool IsPasswordHidden(string password)
		{
			var charList = password.Distinct().ToList();
			return (charList.Count == 1 && charList[0] == '*');
		}
	}

}
