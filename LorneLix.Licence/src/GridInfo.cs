/*
 * Holds the grID username, serialised as an unqualified "Username" element, and checks that it is
 * present.
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace LorneLix.Licence
{
    [global::System.Serializable]
    public  class GridInfo
    {
        const string invalid_str_UsernameEmpty = "The grID username is empty.";

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, ElementName = "Username")]
        public string UserName { get; set; }

        /// <summary>
        /// For a null or empty name, appends the reason and returns false. The reason builder is
        /// written to only on that path.
        /// </summary>
        public bool IsValid(StringBuilder reason)
        {
            if (string.IsNullOrEmpty(UserName))
            {
                reason.AppendLine(invalid_str_UsernameEmpty);
                return false;
            }

            return true;
        }
    }
}
