using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LorneLix.Data.DatabaseAccess
{
	///<summary>
	///This is the base class for any data access record type.
	///</summary>
	public class DataAccessRecord
	{
		/// <summary>
		/// XmlSerializer needs a public parameterless constructor; Parameters stays null here until
		/// the setter or caller assigns it.
		/// </summary>
		public DataAccessRecord() {}

		///<summary>
		///Constructor.  Used to construct a new data access 
		///record from the component data
		///</summary>
		///<param name="dataSource">Data source.</param>
		///<param name="dataAdapterID">Data Adpater ID.</param>
		///<param name="parameters">Parameters.</param>
		public DataAccessRecord(string dataSource, string dataAdapterID, IDictionary parameters)
		{
			DataSource = dataSource;
			DataAdapterID = dataAdapterID;
			Parameters = new Dictionary<string, object>();

			if (parameters == null) Parameters = new Dictionary<string, object>();
			else foreach (DictionaryEntry e in parameters) Parameters.Add(e.Key.ToString(), e.Value);
		}

		///<summary>
		///Data source.
		///</summary>
		public string DataSource { get; set; }

		///<summary>
		///Data adapter ID.
		///</summary>
		public string DataAdapterID { get; set; }

		/// <summary>
		/// Parameters
		/// </summary>
		[XmlIgnore]
		public Dictionary<string, object> Parameters { get; set; }

		/// <summary>
		/// This provides a implementation for the Serialisation as you
		/// cannot serialise a collection that implements IDictionary
		/// </summary>
		[XmlArray("Parameters")]
		[XmlArrayItem("Parameter", Type = typeof(DictionaryEntry))]
		public DictionaryEntry[] ParametersForSerialisation
		{
			get
			{
				// A null dictionary serialises as an empty Parameters element rather than failing.
				if (Parameters == null) return new DictionaryEntry[0];

				var results = new DictionaryEntry[Parameters.Count];
				var i = 0;

				foreach (KeyValuePair<string, object> param in Parameters)
				{
					var dictionaryEntry = new DictionaryEntry()
					{
						Key = param.Key,
						Value = param.Value
					};

					results[i] = dictionaryEntry;
					i++;
				}

				return results;
			}
			set
			{
				// An empty array returns before Clear, so an empty Parameters element leaves any
				// existing entries in place. Each Key is cast to string, so a non-string key
				// throws, and a repeated key throws on Add.
				if (value.Length == 0) return;
				if (Parameters == null) Parameters = new Dictionary<string, object>();
				Parameters.Clear();
				for (int i = 0; i < value.Length; i++)
				{
					Parameters.Add((string)value[i].Key, value[i].Value);
				}
			}
		}
	}
}
