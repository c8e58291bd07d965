/*
 * Stores settings as child elements of an XML file, either directly under the root or under one
 * named child of it, and writes the whole file back after every change. The file is loaded at
 * construction, or on a later Load call, into an XDocument that reads and writes share. Save
 * replaces the file by writing a temporary copy, deleting the original and renaming the copy.
 * Values go through their type converter as an XElement when the converter supports that,
 * otherwise as text.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Linq;

using lornelix.Diagnostics;

namespace LorneLix.Configuration
{
	public class XmlFileSettingsProvider : SettingsProvider
	{
		private readonly string SettingsElementName;

		/// <summary>
		/// Matches a line feed that has no carriage return before it, so bare LF line endings can
		/// be widened to the platform newline.
		/// </summary>
		private static readonly Regex xmlStyleLineEndings = new Regex("(?<!\r)\n", RegexOptions.Compiled);

		public XmlFileSettingsProvider(string fileName)
			: this(fileName, string.Empty)
		{
		}

		public XmlFileSettingsProvider(string fileName, string settingsElementName)
		{
			FileName = fileName;
			SettingsElementName = settingsElementName;

			Load();
		}

		public string FileName { get; private set; }

		public void Load()
		{
			if (!File.Exists(FileName))
			{
				throw new FileNotFoundException("Could not load settings file. File does not exist.", FileName);
			}

			xDoc = XDocument.Load(FileName);

			if (string.IsNullOrWhiteSpace(SettingsElementName))
			{
				settingsElement = xDoc.Root;
			}
			else
			{
				// The named element is looked up in the root's namespace; if it is absent,
				// settingsElement becomes null.
				settingsElement = xDoc.Root.Element(xDoc.Root.Name.Namespace + SettingsElementName);
			}
		}

		private static string NormaliseLineEndings(string input)
		{
			// For example, on Windows "a\nb" becomes "a\r\nb", while an existing "\r\n" is left
			// alone.
			return xmlStyleLineEndings.Replace(input, Environment.NewLine);
		}

		public void Save()
		{
			var tempFile = FileName + ".tmp";

			// A leftover temporary file is removed first; if that fails, the error is only logged
			// and saving continues.
			if (File.Exists(tempFile))
			{
				try
				{
					GLog.Info("Temporary settings file '{0}' already exists; will be deleted.", tempFile);
					File.Delete(tempFile);
				}
				catch (Exception ex)
				{
					GLog.Error(ex, "Failed to delete temporary settings file '{0}'.", tempFile);
				}
			}

			GLog.Verbose("Saving settings to Temporary settings file '{0}'.", tempFile);
			xDoc.Save(tempFile);

			if (File.Exists(FileName))
			{
				try
				{
					GLog.Verbose("Deleting old settings file '{0}'.", FileName);
					File.Delete(FileName);
				}
				catch (Exception ex)
				{
					GLog.Error(ex, "Failed to delete settings file '{0}'.", FileName);
					// Rethrowing here stops the save with the original file still in place and the
					// new contents only in the temporary file.
					throw;
				}
			}

			try
			{
				GLog.Verbose("Renaming tempory settings file from '{0}' to '{1}'.", tempFile, FileName);
				// A failed rename is logged and then rethrown to the caller.
				File.Move(tempFile, FileName);
			}
			catch (Exception ex)
			{
				GLog.Error(ex, "Failed to rename settings file '{0}' to '{1}'.", tempFile, FileName);
				throw;
			}
		}


		private XDocument xDoc;
		private XElement settingsElement;

		protected override bool TryReadValue<T>(string key, out T result)
		{
			var value = settingsElement.Element(settingsElement.Name.Namespace + key);

			if (value == null)
			{
				result = default(T);
				return false;
			}

			var converter = TypeDescriptor.GetConverter(typeof(T));

			if (converter != null && converter.CanConvertFrom(typeof(XElement)))
			{
				result = (T)converter.ConvertFrom(value);
				return true;
			}

			// An element with children is read as its full XML markup, and any other element as
			// its text, before conversion.
			if (value.HasElements)
			{
				var normalisedValue = NormaliseLineEndings(value.ToString()); 
				result = CoerceValue<T>(normalisedValue);
				return true;
			}
			else
			{
				var normalisedValue = NormaliseLineEndings(value.Value);
				result = CoerceValue<T>(normalisedValue);
				return true;
			}
		}

		public override void WriteValue<T>(string key, T value)
		{
			// The converter is looked up from the value instance, so the converter for its runtime
			// type is used.
			var converter = TypeDescriptor.GetConverter(value);

			XElement newElement;

			if (converter.CanConvertTo(typeof(XElement)))
			{
				newElement = (XElement) converter.ConvertTo(null, CultureInfo.InvariantCulture, value, typeof(XElement));
				UpdateNamespace(newElement, settingsElement.Name.Namespace);
				newElement.Name = settingsElement.Name.Namespace + key;
				
				var toBeReplaced = settingsElement.Element(settingsElement.Name.Namespace + key);
				if (toBeReplaced != null)
				{
					// Adding the new element before removing the old one keeps it at the same
					// position among its siblings.
					toBeReplaced.AddAfterSelf(newElement);
					toBeReplaced.Remove();
				}
				else
				{
					settingsElement.Add(newElement);
				}
			}
			else if (converter.CanConvertTo(typeof(string)))
			{ 
				var stringValue = (string) converter.ConvertTo(null, CultureInfo.InvariantCulture, value, typeof(string));

				var targetElement = settingsElement.Element(settingsElement.Name.Namespace + key);
				if (targetElement == null)
				{
					settingsElement.Add(new XElement(settingsElement.Name.Namespace + key, stringValue));
				}
				else
				{
					targetElement.Value = stringValue;
				}
			}
			else
			{
				throw new NotSupportedException(String.Format(CultureInfo.InvariantCulture, "Unable to save values of type '{0}'", typeof(T)));
			}

			Save();
		}

		private void UpdateNamespace(XElement element, XNamespace newNameSpace)
		{
			element.Name = newNameSpace + element.Name.LocalName;
			foreach (var children in element.Elements())
			{
				UpdateNamespace(children, newNameSpace);
			}
		}
	}
}
