using System;
using System.Xml.Serialization;

namespace lornelix.UpdateEngine.DataService.Processes.Downloaders;

/// <summary>
/// How far a downloader has got on one data service: the highest order identifier it has taken from
/// that server, and when that value last changed. Saved in the downloader's state file with
/// XmlSerializer.
/// </summary>
[Serializable]
public class DataServiceState
{
    private string _value;

    /// <summary>
    /// Needed by XmlSerializer.
    /// </summary>
    public DataServiceState() {}

    public DataServiceState(string dataServiceUri)
    {
        DataServiceUri = dataServiceUri;
        ValueLastChanged = DateTime.UtcNow;
    }

    public string DataServiceUri { get; set; }

    /// <summary>
    /// The change time moves only when the value really changes.
    /// </summary>
    public string Value
    {
        get => _value;
        set
        {
            if (value != _value)
            {
                _value = value;
                ValueLastChanged = DateTime.UtcNow;
            }
        }
    }

    /// <summary>
    /// Comes after Value, so a loaded state keeps its saved time.
    /// </summary>
    [XmlElement(DataType = "dateTime")]
    public DateTime ValueLastChanged { get; set; }

    /// <summary>
    /// The address as configured, ignoring case: aliases are mapped to it before this is asked.
    /// </summary>
    public bool MatchesUri(string dataServiceUri)
        => string.Equals(DataServiceUri, dataServiceUri, StringComparison.OrdinalIgnoreCase);

    public TimeSpan CalculateAge()
        => DateTime.UtcNow.Subtract(ValueLastChanged);
}
