/*
 * Event data carrying one file type string, which handlers can read but only the constructor sets.
 */
using System;

namespace lornelix.UpdateEngine.DataService
{
    public class XmlSchemaUnknownEventArgs : System.EventArgs
    {
        public XmlSchemaUnknownEventArgs(string fileType)
        {
            FileType = fileType;
        }

        public string FileType { get; private set; }
    }
}
