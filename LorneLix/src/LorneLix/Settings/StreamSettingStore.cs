/*
 * Turns streams into settings and back for stores whose subclasses supply a reading stream and a
 * writing stream per key and the key list per category. A read goes from TryFindSettingByKey
 * through GetStreamForReading to GetSettingFromStream, which parses an optional metadata header
 * between two '---' lines and hands the remaining text to GetSettingValue. A write goes from
 * AddSetting or UpdateSetting through GetStreamForWriting to WriteSettingToStream, which writes
 * the header followed by the converter's serialised data. SettingMetadata owns both directions of
 * the header format, so its field names must match between ToString and FromStreamReader.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using lornelix.Diagnostics;
using lornelix.Settings.Configuration;
using lornelix.Settings.Exceptions;

namespace lornelix.Settings
{
    public abstract class StreamSettingStore : SettingStoreBase
    {
        protected abstract Stream GetStreamForReading<T>(ISettingKey<T> key);
 
        protected abstract Stream GetStreamForWriting<T>(ISettingKey<T> key);

        protected abstract List<ISettingKey<T>> GetSettingKeysForCategory<T>(ISettingCategory<T> category);

        public StreamSettingStore(string machine, Func<string> getUserId, ISystemClock systemClock, ISettingStoreConfiguration config) 
            : base(machine, getUserId, systemClock, config)
        {
        }
        
        #region SettingsStoreBase overrides

        /// <summary>
        /// Always returns true, even with no matches. A key whose GetSetting raises
        /// SettingNotFoundException is skipped, so the list can be shorter than the key list.
        /// </summary>
        protected override bool TryFindSettingByCategory<T>(ISettingCategory<T> category, out IList<ISetting<T>> settings)
        {
            if (category == null)
                throw new ArgumentNullException("category");
            var results = new List<ISetting<T>>();
            foreach (ISettingKey<T> key in GetSettingKeysForCategory(category))
            {
                try
                {
                     var setting = GetSetting(key);
                     results.Add(setting);
                }
                catch (SettingNotFoundException)
                {
                }
            }
            settings = results;
            return true;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        protected override bool TryFindSettingByKey<T>(ISettingKey<T> key, out ISetting<T> setting)
        {
            if (key == null)
                throw new ArgumentNullException("key");
            // SettingNotFoundException means a plain miss; any other exception, such as a parse or
            // converter failure, is logged and also reported as not found rather than thrown to
            // the caller.
            try
            {
                Stream stream = GetStreamForReading(key);
                setting = GetSettingFromStream(key, stream);
                return true;
            }
            catch(SettingNotFoundException)
            {
                setting = null;
                return false;
            }
            catch(Exception e)
            {
                GLog.Error(e, "Error while attempting to read setting from file");
                setting = null;
                return false;
            }
        }

		/// <summary>
		/// Header written ahead of the setting data: a '---' line, one 'Name: value' line per
		/// property, then a closing '---' line.
		/// </summary>
		private class SettingMetadata
		{
			private const string KeyValueFormat = "{0}: {1}";
			private const string HeaderMarker = "---";
			private const string FooterMarker = "---";

			public string SettingId { get; set; }
			public string CategoryId { get; set; }
			public string ScopeType { get; set; }
			public string ScopeId { get; set; }
			public int ChangeCount { get; set; }
			public string Tags { get; set; }
			public Version DataMinimumAssemblyVersion { get; set; }
			public string Name { get; set; }
			public string LastChangedBy { get; set; }
			public DateTimeOffset LastChanged { get; set; }
			public string Machine { get; set; }

			private static Dictionary<string, string> ReadKeyValueDictionary(StreamReader reader)
			{
				var dictionary = new Dictionary<string, string>();
				// Stops at the footer line or at end of stream, leaving the reader positioned just
				// after the footer, so the caller's next read returns only the data.
				for (var line = reader.ReadLine(); line != null && line != FooterMarker; line = reader.ReadLine())
				{
					var parseIndex = line.IndexOf(':');
					// Splits at the first colon only, so 'Tags: a:b' yields key 'Tags' and value
					// 'a:b'. Lines with no colon, or with a colon at index 0, are skipped. The key
					// is not trimmed, and a repeated key makes Add throw ArgumentException.
					if (parseIndex > 0)
					{
						var key = line.Substring(0, parseIndex);
						var value = line.Substring(parseIndex + 1).Trim();
						dictionary.Add(key, value);
					}
				}
				return dictionary;
			}

			public static SettingMetadata FromStreamReader(StreamReader reader)
			{
				var firstLine = reader.ReadLine();
				// No exact '---' first line means no header; the null return tells
				// GetSettingFromStream to read the whole stream as data.
				if (firstLine == null || firstLine != HeaderMarker)
					return null;
				var metadata = new SettingMetadata();
				var dictionary = ReadKeyValueDictionary(reader);
				metadata.SettingId = ReadStringValue(dictionary, "SettingId");
				metadata.CategoryId = ReadStringValue(dictionary, "CategoryId");
				metadata.ScopeType = ReadStringValue(dictionary, "ScopeType");
				metadata.ScopeId = ReadStringValue(dictionary, "ScopeId");
				metadata.ChangeCount = ReadIntValue(dictionary, "ChangeCount");
				metadata.Tags = ReadStringValue(dictionary, "Tags");
				metadata.DataMinimumAssemblyVersion = ReadVersionValue(dictionary, "DataMinimumAssemblyVersion");
				metadata.Name = ReadStringValue(dictionary, "Name");
				metadata.LastChangedBy = ReadStringValue(dictionary, "LastChangedBy");
				metadata.LastChanged = ReadDateTimeOffsetValue(dictionary, "LastChanged");
				metadata.Machine = ReadStringValue(dictionary, "Machine");
				return metadata;
			}

			public override string ToString()
			{
				using (var writer = new StringWriter(CultureInfo.InvariantCulture))
				{
					writer.WriteLine(HeaderMarker);
					writer.WriteLine(KeyValueFormat, "SettingId", SettingId);
					writer.WriteLine(KeyValueFormat, "CategoryId", CategoryId);
					writer.WriteLine(KeyValueFormat, "ScopeType", ScopeType);
					writer.WriteLine(KeyValueFormat, "ScopeId", ScopeId);
					writer.WriteLine(KeyValueFormat, "ChangeCount", ChangeCount);
					writer.WriteLine(KeyValueFormat, "Tags", Tags);
					writer.WriteLine(KeyValueFormat, "DataMinimumAssemblyVersion", DataMinimumAssemblyVersion);
					writer.WriteLine(KeyValueFormat, "Name", Name);
					writer.WriteLine(KeyValueFormat, "LastChangedBy", LastChangedBy);
					// Written with invariant culture to second precision and without the offset,
					// so the offset and any fraction of a second are not written to the stream.
					writer.WriteLine(KeyValueFormat, "LastChanged", string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss}", LastChanged));
					writer.WriteLine(KeyValueFormat, "Machine", Machine);
					writer.WriteLine(FooterMarker);
					return writer.ToString();
				}
			}

			private static int ReadIntValue(Dictionary<string, string> dictionary, string key)
			{
				int number;
				if (int.TryParse(ReadStringValue(dictionary, key), out number))
					return number;
				// A missing or non-numeric value becomes 0.
				return 0;
			}

			private static DateTimeOffset ReadDateTimeOffsetValue(Dictionary<string, string> dictionary, string key)
			{
				DateTimeOffset dateTimeOffset;
				if (DateTimeOffset.TryParse(ReadStringValue(dictionary, key), out dateTimeOffset))
					return dateTimeOffset;
				// A missing or unparsable value becomes the default DateTimeOffset.
				return new DateTimeOffset();
			}

			private static Version ReadVersionValue(Dictionary<string, string> dictionary, string key)
			{
				Version version;
				return Version.TryParse(ReadStringValue(dictionary, key), out version) ? version : null;
			}

			private static string ReadStringValue(Dictionary<string, string> dictionary, string key)
			{
				string result;
				// Missing keys read as an empty string, so the callers above fall back to their
				// defaults instead of failing.
				return dictionary.TryGetValue(key, out result) ? result : string.Empty;
			}
		}

		[SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times"),
		 SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        protected virtual ISetting<T> GetSettingFromStream<T>(ISettingKey<T> key, Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
	        string dataString;
	        SettingMetadata metadata;
            string name;
            
            // Attempt to read metadata from the file. Fall back to the initial
            // method of reading the setting if there's no metadata available.
	        using (var reader = new StreamReader(stream))
	        {
		        var oldPosition = stream.Position;
		        metadata = SettingMetadata.FromStreamReader(reader);
				if (metadata == null)
				{
					// The first reader may already have buffered more than the first line, so the
					// stream is rewound and read with a new reader to get all of it as data; this
					// needs a seekable stream.
					stream.Seek(0, SeekOrigin.Begin);
					using (var dataReader = new StreamReader(stream))
					{
						dataString = dataReader.ReadToEnd();
					}
				}
				else
				{
					dataString = reader.ReadToEnd();
				}
	        }

	        name = string.Empty;
	        if (metadata != null && !string.IsNullOrEmpty(metadata.Name))
	        {
		        name = metadata.Name;
	        }

	        if (metadata != null && !string.IsNullOrWhiteSpace(metadata.CategoryId) && !string.IsNullOrWhiteSpace(metadata.SettingId))
	        {
		        // With both ids present in the header, the returned setting carries the key
		        // written in the stream, not the key that was asked for.
		        key = new SettingKey<T>(metadata.CategoryId, metadata.SettingId);
	        }

	        // Without a header, the version is 1.0, the change count is 1 and there are no tags.
	        // With a header that lacks ChangeCount, ReadIntValue gives 0 instead of 1.
	        var minimumAssemblyVersion = metadata == null ? new Version(1, 0) : metadata.DataMinimumAssemblyVersion ?? new Version(1, 0);
	        var changeCount = metadata != null ? metadata.ChangeCount : 1;
	        var tags = metadata != null ? SettingTag.CollectionFromString(metadata.Tags) : Enumerable.Empty<ISettingTag>();

            return GetSettingValue(key, name, dataString, minimumAssemblyVersion, 
				DefaultSecurityInformation, changeCount, tags);
        }

		[SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
		private void WriteSettingToStream<T>(ISetting<T> setting, Stream stream, bool incrementChangeCount)
        {
            string data = WriteSettingToString(setting, incrementChangeCount);

	        var encoding = System.Text.Encoding.Unicode;
			var byteCount = encoding.GetByteCount(data);
            // Disposing the writer also disposes the stream passed in, so the caller's stream is
            // closed once the write finishes.
            using (var writer = new StreamWriter(stream, encoding))
            {
				writer.Write(data);
				writer.Flush();

				// Necessary! Prevents leftover stream data at the end of the file. If metadata is changed, both settings
				// can potentially be written at once.
				stream.SetLength(stream.Position);
            }
        }

		/// <summary>
		/// Converts the data with the key's configured converter and puts the metadata text in
		/// front of it. Because ToString ends with the footer line and a newline, the text after
		/// that footer is exactly the converted value, which is what GetSettingFromStream reads
		/// back as data.
		/// </summary>
		private string WriteSettingToString<T>(ISetting<T> setting, bool incrementChangeCount)
		{
			var settingValue = Configuration.GetConfigurationForKey(setting.Key).Converter.ConvertToSerialisedForm(setting.Data);

			var config = Configuration.GetConfigurationForKey(setting.Key);
			// Updates store ChangeCount + 1, so a setting read with count 3 and then updated is
			// written with 4; adds keep the count unchanged.
			var changeCount = incrementChangeCount ? setting.ChangeCount + 1 : setting.ChangeCount;

			var metadata = new SettingMetadata
			{
				SettingId = setting.Key.Id,
				CategoryId = setting.Key.Category.Id,
				ScopeType = config.Scope.Value,
				ScopeId = config.GetScopeId(),
				ChangeCount = changeCount,
				Tags = SettingTag.CollectionToString(setting.Tags),
				DataMinimumAssemblyVersion = settingValue.Version,
				Name = setting.Name,
				LastChangedBy = GetUserId(),
				LastChanged = SystemClock.Now,
				Machine = Machine
			};

			var data = settingValue.Value;
			return metadata + data;
		}

        protected override void AddSetting<T>(ISetting<T> setting)
        {
            if (setting == null)
                throw new ArgumentNullException("setting");
            var stream = GetStreamForWriting(setting.Key);
            // The change count is not incremented for an add, unlike UpdateSetting.
            WriteSettingToStream(setting, stream, false);
        }

        protected override ISetting<T> UpdateSetting<T>(ISetting<T> setting)
        {
            if (setting == null)
                throw new ArgumentNullException("setting");
            var stream = GetStreamForWriting(setting.Key);
            WriteSettingToStream(setting, stream, true);
            // Reads the setting back through GetSetting rather than returning the argument, so the
            // caller gets the incremented change count and the other metadata written to the
            // stream.
            return GetSetting(setting.Key);
        }
        #endregion
    }
}
